using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welvemex.XliffLib.Xliff12.NuModels
{
    /// <summary>
    /// An XLIFF 1.2 document for XmlSerializer. Types below carry no namespace of their own, so
    /// their elements are written in, and read from, the root's XLIFF 1.2 namespace.
    /// </summary>
    [XmlRoot("xliff", Namespace = "urn:oasis:names:tc:xliff:document:1.2")]
    public class Xliff12Document
    {
        public Xliff12Document()
        {
            Version = "1.2";
            Files = new List<XliffFile>();
        }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("file")]
        public List<XliffFile> Files { get; set; }
    }

    public class XliffFile
    {
        [XmlAttribute("original")]
        public string Original { get; set; }

        [XmlAttribute("source-language")]
        public string SourceLanguage { get; set; }

        [XmlAttribute("target-language")]
        public string TargetLanguage { get; set; }

        [XmlAttribute("datatype")]
        public string Datatype { get; set; }

        [XmlAttribute("date")]
        public DateTime Date { get; set; }

        [XmlElement("body")]
        public Body Body { get; set; }
    }

    public class Body
    {
        public Body()
        {
            Groups = new List<Group>();
        }

        [XmlElement("group")]
        public List<Group> Groups { get; set; }
    }
}
