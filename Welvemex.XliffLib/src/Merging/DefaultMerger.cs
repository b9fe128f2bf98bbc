using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;
using Welvemex.XliffLib.Model;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Undoes what the extractors did (inline codes, sentences, paragraphs, macros), then reads
    /// each file as a document, each group as a property group and each unit as a property whose
    /// value is the unit's target text. The document given is changed by the undoing.
    /// </summary>
    public class DefaultMerger : Merger
    {
        private readonly bool copyFromSource;

        /// <summary>
        /// With copyFromSource, a segment whose target is missing or empty takes a copy of its
        /// source; without it, a unit with no target throws an XliffParserException.
        /// </summary>
        public DefaultMerger(bool copyFromSource)
        {
            this.copyFromSource = copyFromSource;
        }

        public override Bundle Merge(XliffDocument document)
        {
            var steps = new List<IProcessingStep>
            {
                new InlineCodeProcessing(),
                new SentenceSplitter(),
                new ParagraphSplitter(),
                new MacroProcessing()
            };

            if (copyFromSource)
            {
                steps.Insert(0, new BlankTargetMerger());
            }

            foreach (var step in steps)
            {
                document = step.ExecuteMerge(document);
            }

            var bundle = new Bundle();
            foreach (var file in document.Files)
            {
                var bundleDocument = new Document
                {
                    SourceIdentifier = file.Original
                };

                bundleDocument.Containers.AddRange(ReadContainers(file.Containers));
                bundle.Documents.Add(bundleDocument);
            }

            return bundle;
        }

        private IEnumerable<PropertyContainer> ReadContainers(IEnumerable<TranslationContainer> containers)
        {
            foreach (var container in containers)
            {
                var group = container as Group;
                if (group != null)
                {
                    var propertyGroup = new PropertyGroup(group.Name);
                    propertyGroup.Containers.AddRange(ReadContainers(group.Containers));
                    yield return propertyGroup;
                }

                var unit = container as Unit;
                if (unit != null)
                {
                    yield return new Property(unit.Name, ReadTarget(unit));
                }
            }
        }

        private string ReadTarget(Unit unit)
        {
            var segment = unit.Resources.OfType<Segment>().First();
            if (segment.Target == null)
            {
                throw new XliffParserException(unit.Id, $"The file is missing a `target` value at Unit {unit.Id} [{unit.SelectorPath}]");
            }

            return string.Concat(segment.Target.Text.Where(t => !(t is CodeTag)).Select(t => t.Text));
        }
    }
}
