// Stand-in for the XLIFF 2.0 object model's reader and writer (Localization.Xliff.OM.Serialization):
// turns XLIFF 2.0 XML into the stand-in's documents and back, refusing what it can't read.
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Localization.Xliff.OM.Core;
using Localization.Xliff.OM.Exceptions;

namespace Localization.Xliff.OM.Serialization
{
    public class XliffWriterSettings
    {
        public bool Indent { get; set; }
    }

    internal static class Xliff20
    {
        public static readonly XNamespace Ns = "urn:oasis:names:tc:xliff:document:2.0";
    }

    public class XliffReader
    {
        public XliffDocument Deserialize(Stream stream)
        {
            XElement root;
            try
            {
                root = XDocument.Load(stream, LoadOptions.PreserveWhitespace).Root;
            }
            catch (XmlException e)
            {
                throw new ValidationException(1, "Not an XML document: " + e.Message, "#");
            }

            if (root.Name != Xliff20.Ns + "xliff")
                throw new ValidationException(2, "The root element must be <xliff> in namespace " + Xliff20.Ns.NamespaceName, "#");

            var version = (string)root.Attribute("version");
            if (version == null || !version.StartsWith("2."))
                throw new ValidationException(3, "The version attribute must be 2.x", "#");

            var document = new XliffDocument(Required(root, "srcLang", "#"))
            {
                Version = version,
                TargetLanguage = (string)root.Attribute("trgLang")
            };

            foreach (var fileElement in root.Elements(Xliff20.Ns + "file"))
            {
                var file = new Core.File(Required(fileElement, "id", document.SelectorPath)) { Original = (string)fileElement.Attribute("original") };
                document.Files.Add(file);
                ReadContainers(fileElement, file.Containers);
            }

            if (document.Files.Count == 0)
                throw new ValidationException(5, "An <xliff> element must hold at least one <file>", "#");

            return document;
        }

        private void ReadContainers(XElement parent, System.Collections.Generic.IList<TranslationContainer> containers)
        {
            foreach (var element in parent.Elements())
            {
                if (element.Name == Xliff20.Ns + "group")
                {
                    var group = new Group(Required(element, "id", "#")) { Name = (string)element.Attribute("name") };
                    containers.Add(group);
                    ReadContainers(element, group.Containers);
                }
                else if (element.Name == Xliff20.Ns + "unit")
                {
                    var unit = new Unit(Required(element, "id", "#")) { Name = (string)element.Attribute("name") };
                    containers.Add(unit);
                    ReadUnit(element, unit);
                }
            }
        }

        private void ReadUnit(XElement element, Unit unit)
        {
            foreach (var segmentElement in element.Elements(Xliff20.Ns + "segment"))
            {
                var segment = new Segment((string)segmentElement.Attribute("id"));
                unit.Resources.Add(segment);

                var source = segmentElement.Element(Xliff20.Ns + "source");
                if (source == null)
                    throw new ValidationException(6, "A <segment> must hold a <source>", segment.SelectorPath);

                segment.Source = new Source();
                ReadText(source, segment.Source, segment.SelectorPath);

                var target = segmentElement.Element(Xliff20.Ns + "target");
                if (target != null)
                {
                    segment.Target = new Target();
                    ReadText(target, segment.Target, segment.SelectorPath);
                }
            }

            if (unit.Resources.Count == 0)
                throw new ValidationException(7, "A <unit> must hold at least one <segment>", unit.SelectorPath);
        }

        private void ReadText(XElement element, ResourceString text, string selectorPath)
        {
            foreach (var node in element.Nodes())
            {
                if (node is XCData)
                    text.Text.Add(new CDataTag(((XCData)node).Value));
                else if (node is XText)
                    text.Text.Add(new PlainText(((XText)node).Value));
                else if (node is XElement)
                    throw new ValidationException(8, "Unsupported inline element <" + ((XElement)node).Name.LocalName + ">", selectorPath);
            }
        }

        private string Required(XElement element, string attribute, string selectorPath)
        {
            var value = (string)element.Attribute(attribute);
            if (string.IsNullOrEmpty(value))
                throw new ValidationException(4, "<" + element.Name.LocalName + "> needs the attribute " + attribute, selectorPath);
            return value;
        }
    }

    public class XliffWriter
    {
        private readonly XliffWriterSettings settings;

        public XliffWriter(XliffWriterSettings settings)
        {
            this.settings = settings;
        }

        public void Serialize(Stream stream, XliffDocument document)
        {
            var root = new XElement(Xliff20.Ns + "xliff",
                new XAttribute("version", document.Version),
                new XAttribute("srcLang", document.SourceLanguage),
                document.TargetLanguage == null ? null : new XAttribute("trgLang", document.TargetLanguage),
                document.Files.Select(f => new XElement(Xliff20.Ns + "file",
                    new XAttribute("id", f.Id),
                    f.Original == null ? null : new XAttribute("original", f.Original),
                    f.Containers.Select(WriteContainer))));

            var xmlSettings = new XmlWriterSettings { Indent = settings.Indent, Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(stream, xmlSettings))
            {
                new XDocument(root).Save(writer);
            }
        }

        private XElement WriteContainer(TranslationContainer container)
        {
            var group = container as Group;
            var unit = container as Unit;
            return new XElement(Xliff20.Ns + (group != null ? "group" : "unit"),
                new XAttribute("id", container.Id),
                container.Name == null ? null : new XAttribute("name", container.Name),
                group != null ? group.Containers.Select(WriteContainer) : null,
                unit != null ? unit.Resources.Select(r => new XElement(Xliff20.Ns + "segment",
                    r.Id == null ? null : new XAttribute("id", r.Id),
                    WriteText("source", r.Source),
                    WriteText("target", r.Target))) : null);
        }

        private XElement WriteText(string name, ResourceString text)
        {
            if (text == null) return null;
            return new XElement(Xliff20.Ns + name,
                text.Text.Select(t => t is CDataTag ? (XNode)new XCData(t.Text) : new XText(t.Text)));
        }
    }
}
