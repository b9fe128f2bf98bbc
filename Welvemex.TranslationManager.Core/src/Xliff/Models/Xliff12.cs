/*
 * Defines the root of an XLIFF 1.2 document and its file elements for XmlSerializer. Xliff12 holds
 * the version and a list of files. Each XliffFile carries language, product and tool attributes, a
 * header and a body, and routes its date through a string property so the attribute text has a
 * fixed layout.
 */
namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("xliff", Namespace = "urn:oasis:names:tc:xliff:document:1.2")]
    public class Xliff12
    {
        /// <summary>
        /// The serializer calls this constructor, so a document without a version attribute still
        /// ends up with 1.2.
        /// </summary>
        public Xliff12()
        {
            Version = "1.2";
        }

        /// <summary>
        /// Only the version attribute changes; the root element's namespace stays the 1.2 one.
        /// </summary>
        public Xliff12(string version)
        {
            Version = version;
        }
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("xml:lang")]
        public string XmlLang { get; set; }

        [XmlElement("file")]
        public List<XliffFile> Files { get; set; }

    }

    public class XliffFile
    {

        [XmlAttribute("original")]
        public string Original { get; set; }

        [XmlAttribute("source-language")]
        public string SourceLanguage { get; set; }

        [XmlAttribute("datatype")]
        public string Datatype { get; set; }

        [XmlAttribute("target-language")]
        public string TargetLanguage { get; set; }

        [XmlAttribute("product-name")]
        public string ProductName { get; set; }

        [XmlAttribute("product-version")]
        public string ProductVersion { get; set; }

        [XmlAttribute("build-num")]
        public string BuildNum { get; set; }

        [XmlAttribute("tool-id")]
        public string ToolId { get; set; }

        [XmlIgnore]
        public DateTime Date { get; set; }

        /// <summary>
        /// Reading parses the attribute text with the current culture, and keeps the clock time of a
        /// trailing Z as it is written; an absent attribute leaves Date at its default.
        /// </summary>
        [XmlAttribute("date")]
        public string FormattedDate
        {
            // Z and T are literal characters here, so the clock time is written as held, with no
            // conversion to UTC; an unset Date is written as DateTime.MinValue.
            get { return this.Date.ToString("yyyy-MM-ddTHH:mm:ssZ"); }
            set { this.Date = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind); }
        }

        [XmlAttribute("space")]
        public string Space { get; set; }

        [XmlElement("header")]
        public Header Header { get; set; }

        [XmlElement("body")]
        public Body Body { get; set; }
    }
}
