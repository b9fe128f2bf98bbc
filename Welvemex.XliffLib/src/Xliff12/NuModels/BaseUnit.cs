/*
 * XmlSerializer models for the units of an XLIFF 1.2 body. A Group holds nested groups and
 * trans-units in one list of their shared base type, and TransUnit adds a datatype and its source
 * and target content.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welvemex.XliffLib.Xliff12.NuModels
{
    /// <summary>A group or trans-unit: what a group holds, kept in document order.</summary>
    public abstract class BaseUnit
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("resname")]
        public string Resname { get; set; }

        [XmlAttribute("extradata")]
        public string Extradata { get; set; }
    }

    public class Group : BaseUnit
    {
        public Group()
        {
            Resources = new List<BaseUnit>();
        }

        /// <summary>
        /// The element name picks the type on read, and the runtime type picks the name on write,
        /// so mixed children keep their document order.
        /// </summary>
        [XmlElement("group", typeof(Group))]
        [XmlElement("trans-unit", typeof(TransUnit))]
        public List<BaseUnit> Resources { get; set; }
    }

    public class TransUnit : BaseUnit
    {
        [XmlAttribute("datatype")]
        public string Datatype { get; set; }

        [XmlElement("source")]
        public ValueGroup Source { get; set; }

        [XmlElement("target")]
        public ValueGroup Target { get; set; }
    }
}
