using System.IO;
using System.Text;
using Localization.Xliff.OM.Core;
using Localization.Xliff.OM.Serialization;
using Welvemex.XliffLib.Model;

namespace Welvemex.XliffLib
{
    /// <summary>Turns a bundle into an XLIFF 2.0 document.</summary>
    public abstract class Extractor
    {
        public abstract XliffDocument Extract(Bundle bundle, string sourceLanguage, string targetLanguage);

        /// <summary>The document as XLIFF 2.0 XML, indented when indent is set.</summary>
        public string Write(XliffDocument document, bool indent)
        {
            using (var stream = new MemoryStream())
            {
                new XliffWriter(new XliffWriterSettings { Indent = indent }).Serialize(stream, document);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
