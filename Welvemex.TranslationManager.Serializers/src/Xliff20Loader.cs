/*
 * Reads and writes Xliff 2.0 documents through the Localization.Xliff.OM reader and writer, with
 * file helpers that open or create the file around them. PreValidateXml can run on a raw stream
 * before ReadFromStream; it removes every notes element and returns a new rewound stream, or the
 * input stream rewound when the XML can't be parsed.
 */
using Welvemex.TranslationManager.Core.Serializers;
using Localization.Xliff.OM.Core;
using Localization.Xliff.OM.Serialization;
using System.IO;
using System.Xml;

namespace Welvemex.TranslationManager.Serializers
{
    public class Xliff20Loader
        : ITranslationLoader<XliffDocument>
    {
        public string Name
        {
            get { return "Xliff 2.0 Loader"; }
        }

        public string Format
        {
            get { return "Xliff.2.0"; }
        }

        public void WriteToStream(Stream stream, XliffDocument document)
        {
            // Indented output keeps saved files readable for translators.
            var settings = new XliffWriterSettings {
                Indent = true
            };
            

            var serializer = new XliffWriter(settings);

            serializer.Serialize(stream, document);
        }
        public XliffDocument ReadFromStream(System.IO.Stream stream)
        {
            var reader = new XliffReader();

            return reader.Deserialize(stream);
        }

        /// <summary>
        ///  some CAT tools populate notes with the Xliff 1.2 
        ///  structure, this is a work around to catch those
        ///  noted and remove them before the deserialization
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public Stream PreValidateXml(Stream stream)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(stream);

                // Matching on local-name finds notes elements in any namespace.
                var nodes = doc.SelectNodes("//*[local-name()='notes']");
                if (nodes != null && nodes.Count > 0)
                {
                    for (var i = 0; i < nodes.Count; i++)
                    {
                        nodes[i].ParentNode.RemoveChild(nodes[i]);
                    }
                }

                // The caller owns and must dispose this stream.
                var outStream = new MemoryStream();
                using (var writer = XmlWriter.Create(outStream))
                {
                    doc.WriteTo(writer);
                    writer.Flush();
                    // Rewound after flushing so the caller reads the cleaned XML from its start;
                    // with default settings XmlWriter leaves outStream open when disposed.
                    outStream.Seek(0, SeekOrigin.Begin);
                }
                return outStream;
            }
            catch
            {
                // The input is given back from its start, for the deserializer to read and report.
                if (stream.CanSeek)
                    stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
        }



        public XliffDocument LoadFromFile(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                throw new FileNotFoundException("Cannot find " + filePath);
            }

            // Reads the file as it stands; PreValidateXml is not applied here.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return ReadFromStream(stream);
            }
        }

        public void SaveToFile(XliffDocument xliff, string filePath, bool overwrite)
        {
            // With overwrite false an existing file is kept, and the save throws an IOException.
            if (overwrite && System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            // A bare file name has no directory part, so nothing is created; CreateDirectory does
            // nothing for a folder that already exists.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(filePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // Create truncates an existing file, while CreateNew throws if the file exists.
            using (StreamWriter writer = new StreamWriter(new FileStream(filePath, overwrite ? FileMode.Create : FileMode.CreateNew)))
            {
                WriteToStream(writer.BaseStream, xliff);
                writer.Close();
            }
        }
    }
}
