using Welvemex.TranslationManager.Core.Xliff.Models;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Umbraco.Core.IO;

namespace Welvemex.TranslationManager.Core.Xliff
{
    /// <summary>
    /// Reads and writes XLIFF 1.2 with XmlSerializer for any serialisable model type.
    /// </summary>
    public class Xliff12GenericLoader<TObject> : IXliffIOHelper<TObject>
    {
        // read
        public TObject ReadFromStream(Stream stream)
        {
            // The whole document is loaded and its target content rewritten before deserialising.
            var xml = WrapCData(stream);

            using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                var serializer = new XmlSerializer(typeof(TObject));
                return (TObject)serializer.Deserialize(mem);
            }
        }

        public void WriteToStream(Stream stream, TObject xliff)
        {
                var serializer = new XmlSerializer(typeof(TObject));
                serializer.Serialize(stream, xliff);
        }

        public TObject LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("cannot find xliff file", filePath);

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return ReadFromStream(fs);
            }
        }

        public void SaveToFile(TObject xliff, string filePath, bool overwrite = true)
        {
            // Creates the target folder first, because StreamWriter throws when the directory is
            // missing.
            if(!string.IsNullOrEmpty(Path.GetDirectoryName(filePath)) && !Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            var serializer = new XmlSerializer(typeof(TObject));
            // With overwrite false an existing file is left as it is and an IOException is thrown.
            using (TextWriter writer = new StreamWriter(new FileStream(filePath, overwrite ? FileMode.Create : FileMode.CreateNew), Encoding.UTF8))
            {
                serializer.Serialize(writer, xliff);
            }
        }

        /// <summary>
        /// this is kind of a hack, but the CDATA tags are getting lost in 
        /// serialization so we need to wrap the content in a CDATA block 
        /// first. this is harder than it should be because the file can have
        /// CDATA acready in it.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private string WrapCData(Stream stream)
        {
            var x = XElement.Load(stream);
            foreach (var target in x.Descendants().Where(y => y.Name.LocalName == "target"))
            {
                // Replaces each target's children with one CDATA section of its text value. Any
                // child elements inside a target are flattened into text.
                target.ReplaceNodes(new XCData(target.Value));
            }

            return x.ToString(SaveOptions.DisableFormatting);
        }
    }
}
