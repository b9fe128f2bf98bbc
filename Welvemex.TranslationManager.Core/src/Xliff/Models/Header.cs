/*
 * Maps the XLIFF header element: skeleton file, phase group, glossaries, references, counts,
 * properties, notes and tools, with repeated children read as flat element lists. Glossary and
 * reference entries reuse FileElement, so each holds either an internal or an external file.
 */
namespace Welvemex.TranslationManager.Core.Xliff.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class Header
    {
        [XmlElement("skl")]
        public FileElement Skl { get; set; }

        [XmlElement("phase-group")]
        public PhaseGroup PhaseGroup { get; set; }

        [XmlElement("glossary")]
        public List<FileElement> Glossaries { get; set; }

        [XmlElement("reference")]
        public List<FileElement> References { get; set; }

        [XmlElement("count-group")]
        public List<CountGroup> Counts { get; set; }

        [XmlElement("prop-group")]
        public List<PropGroup> Props { get; set; }

        [XmlElement("note")]
        public List<Note> Notes { get; set; }

        [XmlElement("tool")]
        public List<Tool> Tools { get; set; }
    }
}
