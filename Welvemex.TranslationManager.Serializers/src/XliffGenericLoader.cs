/*
 * Generic XmlSerializer-based loader for any serializable Xliff model. Reading parses the stream
 * into an XElement, rewrites each target element's content as a single CDATA section, re-encodes
 * the text as UTF-8 and deserializes it into TObject. Writing serializes straight to the stream or
 * file without the CDATA step.
 */
using Welvemex.TranslationManager.Core.Serializers;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Welvemex.TranslationManager.Serializers
{
    public class XliffGenericLoader<TObject>
        : ITranslationLoader<TObject>
    {
        public string Name
        {
            get { return "Xliff 1.2 Loader"; }
        }

        public string Format
        {
            get { return "Xliff.1.2"; }
        }

        public TObject ReadFromStream(System.IO.Stream stream)
        {
            // load from the stream - and wrap the targets in CDATA - if they 
            // aren't already. (Trados missing the cdata). 
            var text = WrapCData(stream);

            // XElement.ToString emits no XML declaration, so the UTF-8 bytes can't clash with an
            // encoding declared in the source file.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                XmlSerializer xs = new XmlSerializer(typeof(TObject));
                return (TObject)xs.Deserialize(ms);
            }

        }

        public void WriteToStream(Stream stream, TObject xliff)
        {
            XmlSerializer xs = new XmlSerializer(typeof(TObject));
            xs.Serialize(stream, xliff);
        }

        public TObject LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("cannot find xliff file", filePath);
            }

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return ReadFromStream(stream);
            }
        }

        /// <summary>
        /// Overwrite defaults to true; with false an existing file makes the FileStream throw.
        /// </summary>
        public void SaveToFile(TObject xliff, string filePath, bool overwrite = true)
        {
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(filePath)) && !Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            XmlSerializer xs = new XmlSerializer(typeof(TObject));
            // With overwrite false an existing file is kept, and the save throws an IOException.
            using (TextWriter writer = new StreamWriter(new FileStream(filePath, overwrite ? FileMode.Create : FileMode.CreateNew), Encoding.UTF8))
            {
                xs.Serialize(writer, xliff);
            }
            

        }

        private string WrapCData(Stream stream)
        {
            XElement doc = XElement.Load(stream);
            // Matches by local name, so target elements in any namespace are wrapped.
            var notCdata = doc.Descendants().Where(x => x.Name.LocalName == "target");
            foreach (var target in notCdata)
            {
                // Value joins all descendant text, so inline markup is flattened, e.g.
                // "<target>a<g>b</g></target>" becomes CDATA "ab".
                target.ReplaceNodes(new XCData(target.Value));
            }

            // Formatting is disabled so whitespace inside the text stays exactly as read.
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
