/*
 * Wraps a file that is either embedded as internal-file or referenced as external-file.
 */
namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    using System.Xml.Serialization;

    public class FileElement
    {
        [XmlElement("internal-file")]
        public InternalFile InternalFile { get; set; }

        [XmlElement("external-file")]
        public ExternalFile ExternalFile { get; set; }
    }
}
