/*
 * Reads and writes XLIFF 2.0 documents through the Localization.Xliff object model. Streams use
 * XliffReader and XliffWriter with indentation. LoadFromFile throws FileNotFoundException for a
 * missing file. SaveToFile creates the target folder if needed and writes the text from a
 * SimpleExtractor, not from XliffWriter.
 */
using System.IO;
using System.Xml.Serialization;
using Welvemex.XliffLib;
using Localization.Xliff.OM.Core;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core.Xliff
{
    public class Xliff20IOHelper : IXliffIOHelper<XliffDocument>
    {
        public void WriteToStream(Stream stream, XliffDocument doc)
        {
            Localization.Xliff.OM.Serialization.XliffWriterSettings writerSettings = 
                        new Localization.Xliff.OM.Serialization.XliffWriterSettings() { Indent = true };

            Localization.Xliff.OM.Serialization.XliffWriter writer = 
                        new Localization.Xliff.OM.Serialization.XliffWriter(writerSettings);

            // Writes straight to the given stream and does not close it, so the caller owns the
            // stream.
            writer.Serialize(stream, doc);
        }

        public XliffDocument ReadFromStream(Stream fileStream)
        {
            Localization.Xliff.OM.Serialization.XliffReader reader = 
                        new Localization.Xliff.OM.Serialization.XliffReader();

            return reader.Deserialize(fileStream);
        }
        /// <summary>
        /// Opens the file read-only and disposes it once the document is read.
        /// </summary>
        public XliffDocument LoadFromFile(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
                throw new FileNotFoundException("cannot find xliff file", filePath);

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return ReadFromStream(fs);
            }
        }

        public void SaveToFile(XliffDocument xliff, string filePath, bool overwrite = true)
        {
            // With overwrite set, an existing file is deleted first; without it, an existing file
            // is left as it is and an IOException is thrown.
            if (overwrite && System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);


            // A bare file name has an empty directory part, so no folder is created.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(filePath)) && !Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            // The file text comes from SimpleExtractor, so it can differ from WriteToStream's
            // output for the same document.
            Extractor  ex = new SimpleExtractor();
            // StreamWriter uses UTF-8 by default; FileMode.CreateNew throws if the file exists.
            using (StreamWriter stream = new StreamWriter(new FileStream(filePath, overwrite ? FileMode.Create : FileMode.CreateNew)))
            {
                stream.Write(ex.Write(xliff, true));
                stream.Close();
            }
        }

    }
}
