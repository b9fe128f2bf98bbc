/*
 * Maps one XLIFF trans-unit, with its identifying and menu attributes, source, target and
 * segmented source text, context, count and property groups, notes and alternative translations.
 * All three text parts use ValueGroup, so any inline markup inside them is flattened into plain
 * text on reading.
 */
namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;

    public class TransUnit : BaseUnit
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("xml:space")]
        public string XmlSpace { get; set; }

        [XmlAttribute("datatype")]
        public string Datatype { get; set; }

        [XmlAttribute("phase-name")]
        public string PhaseName { get; set; }

        [XmlAttribute("help-id")]
        public string HelpId { get; set; }

        [XmlAttribute("menu")]
        public string Menu { get; set; }

        [XmlAttribute("menu-option")]
        public string MenuOption { get; set; }

        [XmlAttribute("menu-name")]
        public string MenuName { get; set; }

        [XmlElement("source")]
        public ValueGroup Source { get; set; }

        [XmlElement("target")]
        public ValueGroup Target { get; set; }

        [XmlElement("seg-source")]
        public ValueGroup SegSource { get; set; }

        [XmlElement("context-group")]
        public List<ContextGroup> ContextGroups { get; set; }

        [XmlElement("count-group")]
        public List<CountGroup> CountGroups { get; set; }

        [XmlElement("prop-group")]
        public List<PropGroup> PropGroups { get; set; }

        [XmlElement("note")]
        public List<Note> Notes { get; set; }

        /// <summary>
        /// Each alt-trans is read as a ValueGroup, so its nested child elements become
        /// space-separated text in Value, and writing emits only that text as CDATA.
        /// </summary>
        [XmlElement("alt-trans")]
        public List<ValueGroup> AltTrans { get; set; }
    }
}
