// Stand-in for the XLIFF 2.0 object model's reader and writer (Localization.Xliff.OM.Serialization):
// turns XLIFF 2.0 XML into the stand-in's documents and back, refusing what it can't read.
using System.Collections.Generic;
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
            // Only <group> and <unit> children are read, and any other child of a file or group,
            // such as <notes>, is dropped without notice. Localization.Xliff.OM's reader keeps
            // notes in its model.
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
            var originalData = element.Element(Xliff20.Ns + "originalData");
            if (originalData != null)
            {
                unit.OriginalData = new OriginalData();
                foreach (var data in originalData.Elements(Xliff20.Ns + "data"))
                {
                    unit.OriginalData.DataElements.Add(new Data(Required(data, "id", unit.SelectorPath), data.Value));
                }
            }

            // Only <segment> and <ignorable> are read, and of them only the id, source and target.
            // A unit's notes and a segment's state, subState and canResegment are dropped, unlike
            // Localization.Xliff.OM, which reads them into its Unit and Segment objects.
            foreach (var resourceElement in element.Elements())
            {
                ContainerResource resource;
                if (resourceElement.Name == Xliff20.Ns + "segment")
                    resource = new Segment((string)resourceElement.Attribute("id"));
                else if (resourceElement.Name == Xliff20.Ns + "ignorable")
                    resource = new Ignorable((string)resourceElement.Attribute("id"));
                else
                    continue;

                unit.Resources.Add(resource);

                var source = resourceElement.Element(Xliff20.Ns + "source");
                if (source == null)
                    throw new ValidationException(6, "A <" + resourceElement.Name.LocalName + "> must hold a <source>", resource.SelectorPath);

                resource.Source = new Source();
                ReadText(source, resource.Source.Text, resource.SelectorPath);

                var target = resourceElement.Element(Xliff20.Ns + "target");
                if (target != null)
                {
                    resource.Target = new Target();
                    ReadText(target, resource.Target.Text, resource.SelectorPath);
                }
            }

            if (!unit.Resources.OfType<Segment>().Any())
                throw new ValidationException(7, "A <unit> must hold at least one <segment>", unit.SelectorPath);
        }

        private void ReadText(XElement element, IList<ResourceStringContent> text, string selectorPath)
        {
            foreach (var node in element.Nodes())
            {
                if (node is XCData)
                    text.Add(new CDataTag(((XCData)node).Value));
                else if (node is XText)
                    text.Add(new PlainText(((XText)node).Value));
                else if (node is XElement)
                    text.Add(ReadCode((XElement)node, selectorPath));
            }
        }

        private CodeTag ReadCode(XElement element, string selectorPath)
        {
            CodeTag code;
            if (element.Name == Xliff20.Ns + "ph")
            {
                code = new PlaceholderTag((string)element.Attribute("id"))
                {
                    DataRef = (string)element.Attribute("dataRef"),
                    Disp = (string)element.Attribute("disp")
                };
            }
            else if (element.Name == Xliff20.Ns + "pc")
            {
                var spanning = new SpanningCodeTag((string)element.Attribute("id"))
                {
                    DataRefStart = (string)element.Attribute("dataRefStart"),
                    DataRefEnd = (string)element.Attribute("dataRefEnd"),
                    DispStart = (string)element.Attribute("dispStart"),
                    DispEnd = (string)element.Attribute("dispEnd")
                };
                ReadText(element, spanning.Content, selectorPath);
                code = spanning;
            }
            else if (element.Name == Xliff20.Ns + "sc")
            {
                code = new StartCodeTag((string)element.Attribute("id"))
                {
                    DataRef = (string)element.Attribute("dataRef"),
                    Disp = (string)element.Attribute("disp")
                };
            }
            else if (element.Name == Xliff20.Ns + "ec")
            {
                code = new EndCodeTag((string)element.Attribute("id"))
                {
                    StartRef = (string)element.Attribute("startRef"),
                    DataRef = (string)element.Attribute("dataRef"),
                    Disp = (string)element.Attribute("disp")
                };
            }
            else
            {
                // Any inline element other than <ph>, <pc>, <sc> or <ec>, such as <mrk> or <cp>,
                // stops the read with this exception. Localization.Xliff.OM reads such elements
                // into objects of its model.
                throw new ValidationException(8, "Unsupported inline element <" + element.Name.LocalName + ">", selectorPath);
            }

            code.Type = (string)element.Attribute("type");
            code.SubType = (string)element.Attribute("subType");
            return code;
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

            if (settings.Indent)
                Indent(root, 0);

            var xmlSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(stream, xmlSettings))
            {
                new XDocument(root).Save(writer);
            }
        }

        /// <summary>
        /// Indents with white space between elements only, never inside a source, target or data:
        /// XmlWriter's own indenting would put it before an inline code that starts a text.
        /// </summary>
        private void Indent(XElement element, int depth)
        {
            if (element.Name == Xliff20.Ns + "source" || element.Name == Xliff20.Ns + "target" || element.Name == Xliff20.Ns + "data" || !element.HasElements)
                return;

            foreach (var child in element.Elements().ToList())
            {
                child.AddBeforeSelf(new XText(System.Environment.NewLine + new string(' ', 2 * (depth + 1))));
                Indent(child, depth + 1);
            }

            element.Add(new XText(System.Environment.NewLine + new string(' ', 2 * depth)));
        }

        private XElement WriteContainer(TranslationContainer container)
        {
            var group = container as Group;
            var unit = container as Unit;
            return new XElement(Xliff20.Ns + (group != null ? "group" : "unit"),
                new XAttribute("id", container.Id),
                container.Name == null ? null : new XAttribute("name", container.Name),
                group != null ? group.Containers.Select(WriteContainer) : null,
                unit != null && unit.OriginalData != null ? new XElement(Xliff20.Ns + "originalData",
                    unit.OriginalData.DataElements.Select(d => new XElement(Xliff20.Ns + "data", new XAttribute("id", d.Id), d.Text))) : null,
                unit != null ? unit.Resources.Select(r => new XElement(Xliff20.Ns + (r is Ignorable ? "ignorable" : "segment"),
                    r.Id == null ? null : new XAttribute("id", r.Id),
                    WriteText("source", r.Source),
                    WriteText("target", r.Target))) : null);
        }

        private XElement WriteText(string name, ResourceString text)
        {
            if (text == null) return null;
            return new XElement(Xliff20.Ns + name, text.Text.Select(WriteContent));
        }

        private XNode WriteContent(ResourceStringContent content)
        {
            if (content is CDataTag) return new XCData(content.Text);
            if (!(content is CodeTag)) return new XText(content.Text);

            var code = (CodeTag)content;
            XElement element;
            if (code is PlaceholderTag)
            {
                var placeholder = (PlaceholderTag)code;
                element = new XElement(Xliff20.Ns + "ph", Attribute("id", code.Id), Attribute("dataRef", placeholder.DataRef), Attribute("disp", placeholder.Disp));
            }
            else if (code is SpanningCodeTag)
            {
                var spanning = (SpanningCodeTag)code;
                element = new XElement(Xliff20.Ns + "pc", Attribute("id", code.Id),
                    Attribute("dataRefStart", spanning.DataRefStart), Attribute("dataRefEnd", spanning.DataRefEnd),
                    Attribute("dispStart", spanning.DispStart), Attribute("dispEnd", spanning.DispEnd));
            }
            else if (code is StartCodeTag)
            {
                var start = (StartCodeTag)code;
                element = new XElement(Xliff20.Ns + "sc", Attribute("id", code.Id), Attribute("dataRef", start.DataRef), Attribute("disp", start.Disp));
            }
            else
            {
                var end = (EndCodeTag)code;
                element = new XElement(Xliff20.Ns + "ec", Attribute("id", code.Id), Attribute("startRef", end.StartRef), Attribute("dataRef", end.DataRef), Attribute("disp", end.Disp));
            }

            element.Add(Attribute("type", code.Type), Attribute("subType", code.SubType));
            if (code is SpanningCodeTag)
                element.Add(((SpanningCodeTag)code).Content.Select(WriteContent));
            return element;
        }

        private XAttribute Attribute(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
        }
    }
}
