using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;
using Welvemex.XliffLib.Model;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// One file for each document, a group for each property group and a unit for each property,
    /// holding its value as one segment: text with markup in it as CDATA, other text as it is.
    /// The target is written only when the property has a target value. Ids come from one running
    /// count over the document (f1, g2, u3, ...).
    /// </summary>
    public class SimpleExtractor : Extractor
    {
        public override XliffDocument Extract(Bundle bundle, string sourceLanguage, string targetLanguage)
        {
            var document = new XliffDocument(sourceLanguage)
            {
                TargetLanguage = targetLanguage
            };

            var ids = new IdGenerator(Enumerable.Empty<string>());
            foreach (var bundleDocument in bundle.Documents)
            {
                var file = new File(ids.Next("f"))
                {
                    Original = bundleDocument.SourceIdentifier
                };

                AddContainers(file.Containers, bundleDocument.Containers, ids);
                document.Files.Add(file);
            }

            return document;
        }

        private void AddContainers(IList<TranslationContainer> containers, IEnumerable<PropertyContainer> items, IdGenerator ids)
        {
            foreach (var item in items)
            {
                var propertyGroup = item as PropertyGroup;
                if (propertyGroup != null)
                {
                    var group = new Group(ids.Next("g"))
                    {
                        Name = propertyGroup.Name
                    };

                    AddContainers(group.Containers, propertyGroup.Containers, ids);
                    containers.Add(group);
                }

                var property = item as Property;
                if (property != null)
                {
                    var unit = new Unit(ids.Next("u"))
                    {
                        Name = property.Name
                    };

                    var segment = new Segment { Source = new Source() };
                    AddText(segment.Source, property.SourceValue);
                    if (!string.IsNullOrEmpty(property.TargetValue))
                    {
                        segment.Target = new Target();
                        AddText(segment.Target, property.TargetValue);
                    }

                    unit.Resources.Add(segment);
                    containers.Add(unit);
                }
            }
        }

        private void AddText(ResourceString text, string value)
        {
            if (string.IsNullOrEmpty(value)) return;

            text.Text.Add(HtmlTokenizer.ContainsMarkup(value) ? (ResourceStringContent)new CDataTag(value) : new PlainText(value));
        }
    }
}
