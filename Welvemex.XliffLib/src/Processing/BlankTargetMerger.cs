using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Fills every segment whose target is missing or holds no text with a copy of its source,
    /// so the merge steps that follow always find a target. Segments with a target keep it.
    /// </summary>
    public class BlankTargetMerger : IProcessingStep
    {
        public XliffDocument ExecuteExtraction(XliffDocument document)
        {
            return document;
        }

        public XliffDocument ExecuteMerge(XliffDocument document)
        {
            foreach (var file in document.Files)
            {
                MergeContainers(file.Containers);
            }

            return document;
        }

        private void MergeContainers(IEnumerable<TranslationContainer> containers)
        {
            foreach (var container in containers)
            {
                var group = container as Group;
                if (group != null)
                {
                    MergeContainers(group.Containers);
                }

                var unit = container as Unit;
                if (unit != null)
                {
                    foreach (var segment in unit.Resources.OfType<Segment>())
                    {
                        if (segment.Target == null || segment.Target.Text.Count == 0)
                        {
                            segment.Target = new Target();
                            foreach (var text in ContentBuilder.Copy(segment.Source.Text))
                            {
                                segment.Target.Text.Add(text);
                            }
                        }
                    }
                }
            }
        }
    }
}
