/*
 * Maps the XLIFF body element and its nested group hierarchy for XmlSerializer. Body holds groups,
 * translation units and binary units as flat sibling element lists, and Group repeats those same
 * three lists, so groups can nest to any depth. BinUnit pairs a FileElement source with a single
 * BinTarget.
 */
namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Each list maps repeated sibling elements with no wrapper element. On writing, all group
    /// elements come first, then trans-unit, then bin-unit, whatever their interleaving was when
    /// read.
    /// </summary>
    public class Body
    {
        [XmlElement("group")]
        public List<Group> Groups { get; set; }

        [XmlElement("trans-unit")]
        public List<TransUnit> TransUnits { get; set; }

        [XmlElement("bin-unit")]
        public List<BinUnit> BinUnits { get; set; }
    }

    public class BinUnit : BaseUnit
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("mime-type")]
        public string MimeType { get; set; }

        [XmlElement("bin-target")]
        public BinTarget BinTargets { get; set; }

        [XmlElement("bin-source")]
        public FileElement BinSource { get; set; }
    }

    public class BinTarget
    {
        public BinTarget()
        {

        }

        public BinTarget(string value)
        {
            Value = value;
        }

        [XmlAttribute("xml:lang")]
        public string XmlLang { get; set; }

        /// <summary>
        /// Value has no XmlText mapping, so the serializer writes it as a child element named
        /// Value, not as the element's text.
        /// </summary>
        public string Value { get; set; }
    }

    public class Group : BaseUnit
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("datatype")]
        public string Datatype { get; set; }

        [XmlAttribute("space")]
        public string Space { get; set; }

        [XmlElement("context-group")]
        public List<ContextGroup> ContextGroups { get; set; }

        [XmlElement("count-group")]
        public List<CountGroup> CountGroups { get; set; }

        [XmlElement("prop-group")]
        public List<PropGroup> PropGroups { get; set; }

        [XmlElement("note")]
        public List<Note> Notes { get; set; }

        [XmlElement("group")]
        public List<Group> Groups { get; set; }

        [XmlElement("trans-unit")]
        public List<TransUnit> TransUnits { get; set; }

        [XmlElement("bin-unit")]
        public List<BinUnit> BinUnits { get; set; }
    }
}
