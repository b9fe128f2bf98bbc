using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Welvemex.XliffLib.Xliff12.NuModels
{
    /// <summary>
    /// The content of a source or target as one string. It is written as one CDATA section; on
    /// read, text and CDATA give their text and inline elements (bpt, ept, g, x, ...) their XML, in
    /// document order.
    /// </summary>
    public class ValueGroup
    {
        public ValueGroup()
        {
            Value = string.Empty;
        }

        public ValueGroup(string value)
        {
            Value = value;
        }

        [XmlIgnore]
        public string Value { get; set; }

        [XmlText]
        [XmlAnyElement]
        public XmlNode[] Nodes
        {
            get { return new XmlNode[] { new XmlDocument().CreateCDataSection(Value) }; }
            set { Value = value == null ? string.Empty : string.Concat(value.Select(n => n is XmlElement ? n.OuterXml : n.Value)); }
        }
    }
}
