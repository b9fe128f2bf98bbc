/*
 * Holds the small XLIFF parts shared by headers, groups and units: phases, contexts, notes,
 * properties and embedded files, each mapped to XML attributes and text for XmlSerializer.
 * ValueGroup works differently: it keeps element content as one plain string, which two
 * serializer-facing properties fill while reading and write back as a single CDATA section.
 */
namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;

    public class PhaseGroup
    {
        [XmlElement("phase")]
        public List<Phase> Phases { get; set; }
    }

    public class Phase
    {
        /// <summary>
        /// The serializer needs this parameterless constructor; the Obsolete mark only raises a
        /// compiler warning for direct callers.
        /// </summary>
        [Obsolete("Consider using the paramtered constructure to ensure required attributes are set")]
        public Phase()
        {
        }

        public Phase(string phaseName, string processName)
        {
            PhaseName = phaseName;
            ProcessName = processName;
        }

        [XmlAttribute("phase-name")]
        public string PhaseName { get; set; }

        [XmlAttribute("process-name")]
        public string ProcessName { get; set; }

        [XmlAttribute("company-name")]
        public string CompanyName { get; set; }

        /// <summary>
        /// As a value type with no Specified companion, Date is always written, as
        /// DateTime.MinValue when never set.
        /// </summary>
        [XmlAttribute("date")]
        public DateTime Date { get; set; }

        [XmlAttribute("job-id")]
        public string JobId { get; set; }

        [XmlAttribute("contact-name")]
        public string ContactName { get; set; }

        [XmlAttribute("contact-email")]
        public string ContactEmail { get; set; }

        [XmlAttribute("contact-phone")]
        public string ContactPhone { get; set; }

        [XmlElement("note")]
        public List<Note> Notes { get; set; }
    }

    public class Context
    {
        public Context()
        {

        }

        public Context(string contextType, string value)
        {
            ContextType = contextType;
            Value = value;
        }

        [XmlAttribute("context-type")]
        public string ContextType { get; set; }

        [XmlAttribute("match-mandatory")]
        public string MatchMandatory { get; set; }

        [XmlAttribute("crc")]
        public string Crc { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class InternalFile
    {
        [XmlAttribute("from")]
        public string Form { get; set; }

        [XmlAttribute("crc")]
        public string Crc { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class Note
    {
        public Note()
        {
        }

        public Note(string value)
        {
            Value = value;
        }

        [XmlText]
        public string Value { get; set; }

        [XmlAttribute("xml:lang")]
        public string XmlLang { get; set; }

        [XmlAttribute("from")]
        public string From { get; set; }

        /// <summary>
        /// Always written as an attribute; an unset priority appears as 0.
        /// </summary>
        [XmlAttribute("priority")]
        public int Priority { get; set; }

        [XmlAttribute("annotates")]
        public string Annotates { get; set; }
    }

    public class Prop
    {
        public Prop()
        {
        }

        public Prop(string propType, string value)
        {
            PropType = propType;
            Value = value;
        }

        [XmlAttribute("prop-type")]
        public string PropType { get; set; }

        [XmlAttribute("xml:lang")]
        public string XmlLang { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class ValueGroup
    {
        public ValueGroup()
        {

        }

        public ValueGroup(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Value is the only real storage; Elements and CData feed it while reading and render it
        /// while writing. It starts empty so the appends below work on a fresh instance.
        /// </summary>
        [XmlIgnore]
        public string Value { get; set; } = "";

        /// <summary>
        /// Catches any child elements, such as inline markup. Reading appends each one's InnerText
        /// plus a space, and writing yields no child elements, so the markup is lost on a round
        /// trip. Example: "Hello " followed by an inline element holding "world" adds "world "
        /// here, while "Hello " arrives through CData.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Elements
        {
            get { return new XmlElement[0]; }
            set
            {
                if (value != null)
                {
                    foreach (var e in value)
                    {
                        Value = Value + e.InnerText + " ";
                    }
                }
            }
        }

        /// <summary>
        /// Reading appends each text or CDATA node's value with no separator. Writing emits Value
        /// as one CDATA section, or an empty one when Value is empty.
        /// </summary>
        [XmlText]
        public XmlNode[] CData
        {
            get { return this.GetNodeValue(Value); }
            set
            {
                if (value != null)
                {
                    foreach (var e in value)
                    {
                        Value += e.Value;
                    }
                }
            }
        }

        /// <summary>
        /// A throwaway XmlDocument is created only because XmlNode instances must be made by a
        /// document.
        /// </summary>
        private XmlNode[] GetNodeValue(string value)
        {
            var node = new XmlDocument();
            return new XmlNode[] { node.CreateCDataSection(value) };
        }
    }
}
