/*
 * Holds the XLIFF 1.2 unit attributes approved, translate, reformat, restype, resname and
 * extradata as plain strings, which XmlSerializer maps to and from XML attributes.
 */
using System.Xml.Serialization;

namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    public class BaseUnit
    {
        [XmlAttribute("approved")]
        public string Approved { get; set; }

        [XmlAttribute("translate")]
        public string Translate { get; set; }

        [XmlAttribute("reformat")]
        public string Reformat { get; set; }

        [XmlAttribute("restype")]
        public string Restype { get; set; }

        [XmlAttribute("resname")]
        public string Resname { get; set; }

        [XmlAttribute("extradata")]
        public string Extradata { get; set; }
    }
}
