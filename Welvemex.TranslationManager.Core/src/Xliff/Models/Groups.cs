/*
 * These are plain shapes for XmlSerializer. Each attribute property maps to the XLIFF 1.2
 * attribute named in its XmlAttribute, and each list maps to repeated child elements. Every value
 * is kept as a string, with no parsing or validation.
 */
namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The XLIFF 1.2 context-group, count-group, prop-group, external-file and tool elements that
    /// Header, Body, TransUnit and FileElement hold.
    /// </summary>
    public class ContextGroup
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("crc")]
        public string Crc { get; set; }

        [XmlAttribute("purpose")]
        public string Purpose { get; set; }

        /// <summary>
        /// XmlElement on a list writes each Context as a sibling context element directly inside
        /// the group, with no wrapping element.
        /// </summary>
        [XmlElement("context")]
        public List<Context> Contexts { get; set; }
    }

    public class CountGroup
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("count")]
        public List<Count> Counts { get; set; }
    }

    public class Count
    {
        [XmlAttribute("count-type")]
        public string CountType { get; set; }

        [XmlAttribute("phase-name")]
        public string PhaseName { get; set; }

        [XmlAttribute("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// The element's text is the value, so a count element whose text is 12 gives Value "12",
        /// still a string.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    public class PropGroup
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Props, like Counts above, are repeated prop elements placed directly in the group, with
        /// no wrapper.
        /// </summary>
        [XmlElement("prop")]
        public List<Prop> Props { get; set; }
    }

    public class ExternalFile
    {
        [XmlAttribute("href")]
        public string Href { get; set; }

        [XmlAttribute("crc")]
        public string Crc { get; set; }

        [XmlAttribute("uid")]
        public string Uid { get; set; }
    }

    public class Tool
    {
        [XmlAttribute("tool-id")]
        public string ToolId { get; set; }

        [XmlAttribute("tool-name")]
        public string ToolName { get; set; }

        [XmlAttribute("tool-version")]
        public string ToolVersion { get; set; }

        [XmlAttribute("tool-company")]
        public string ToolCompany { get; set; }
    }
}
