/*
 * Converts a translation job into an XLIFF document and reads translated targets back into that
 * job. Serialize makes one file per node, a group per tab and a group per property. Values become
 * nested groups or single-segment units, and all ids come from one shared DocCounter. Containers
 * left empty are dropped, and a job that yields no files fails. When SplitHtml is set, extraction
 * steps then reshape the finished document. Deserialize first runs a chain of merge steps over the
 * incoming document, then matches files, groups and units back to nodes, tabs, properties and
 * inner values by the ids in their names, and writes each target text into the job.
 */
using HtmlAgilityPack;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Serializers;
using Welvemex.TranslationManager.Serializers.Extensions;

using Localization.Xliff.OM.Core;
using Localization.Xliff.OM.Serialization;

using Umbraco.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using Welvemex.TranslationManager.Core;
using Welvemex.XliffLib;

namespace Welvemex.TranslationManager.Serializers
{
    public class Xliff2DirectSerializer : ITranslationSerializer<XliffDocument>
    {
        public string Name => "Xliff 2.0 Direct Serializer";
        public string Format => "Xliff 2.1";

        public Attempt<XliffDocument> Serialize(TranslationJob job, string sourceCulture, string targetCulture, TranslationSerializerOptions options)
        {
            // The cultures are set once, on the document root.
            var document = new XliffDocument(sourceCulture)
            {
                TargetLanguage = targetCulture
            };

            // A single counter serves every id in the document, so prefixes never collide: the
            // first node's file is f1, its first tab g2, that tab's first property g3, and the
            // property's first unit u4.
            DocCounter counter = new DocCounter();

            foreach (var node in job.Nodes)
            {
                // Original joins the node id with the node name; on import Deserialize recovers
                // the id with ExtractId to find the node again.
                var file = new Localization.Xliff.OM.Core.File(counter.GetId("f"))
                {
                    Original = node.Id.AppendToId(node.MasterNodeName)
                };

                foreach (var group in node.Groups)
                {
                    // ProcessGroup later matches this Name against the node's tabs with IdMatches.
                    var segmentGroup = new Group(counter.GetId("g"))
                    {
                        Name = group.Name,
                    };

                    foreach (var property in group.Properties)
                    {
                        // A property with no Source comes back null and is skipped here.
                        var document_group = SerializeProperty(property, counter, options.IncludeTarget);
                        if (document_group != null)
                        {
                            segmentGroup.Containers.Add(document_group);
                        }
                    }

                    // Tabs with no serialisable properties are omitted, and below so are nodes
                    // with no kept tabs, so a job of only empty properties ends in the failure
                    // result.
                    if (segmentGroup.Containers.Count > 0)
                    {
                        file.Containers.Add(segmentGroup);
                    }
                }

                if (file.Containers.Count > 0)
                {
                    document.Files.Add(file);
                }
            }

            if (document.Files.Count > 0)
            {

                // The extraction steps may return a different document instance, so their result
                // replaces the one built above.
                if (options.SplitHtml)
                {
                    document = ProcessExtract(document);
                }

                return Attempt<XliffDocument>.Succeed(document);
            }

            return Attempt<XliffDocument>.Fail(new Exception("No nodes in job"));
        }

        /// <summary>
        /// The group's Name joins the property id and alias so that ProcessPropertyGroup can find
        /// the property on import. The group holds one child per keyed inner value, or a single
        /// unit when the source value is flat.
        /// </summary>
        private Group SerializeProperty(TranslationProperty property, DocCounter idCounter, bool includeTarget)
        {
            if (property.Source == null) return null;


            Group segmentGroup = new Group(idCounter.GetId("g"))
            {
                Name = property.Id.AppendToId(property.Alias)
            };

            if (property.Source.HasChildValues())
            {
                // Each inner value's key becomes its child's Name, which import reads back with
                // ExtractId to look up the matching target inner value.
                foreach (var innerValue in property.Source.InnerValues)
                {
                    TranslationValue target = null;

                    // Without includeTarget the target stays null, so GetSegment writes no target
                    // element for this value.
                    if (includeTarget)
                    {
                        target = property.Target.GetInnerValue(innerValue.Key);
                    }

                    var itm = SerializeValueOrGroup(innerValue.Value, target, innerValue.Key, idCounter);
                    if (itm != null)
                    {
                        segmentGroup.Containers.Add(itm);
                    }
                }
            }
            else
            {
                // A flat value is named by property id plus editor alias. On import a flat target
                // is written directly from the unit, without using this name.
                var unit = SerializeValue(property.Source,
                                          includeTarget ? property.Target : null,
                                          property.Id.AppendToId(property.Source.EditorAlias),
                                          idCounter);

                if (unit != null)
                {
                    segmentGroup.Containers.Add(unit);
                }
            }

            return segmentGroup;
        }


        /// <summary>
        /// Values with children become nested groups, and leaf values become units, recursively to
        /// any depth.
        /// </summary>
        private TranslationContainer SerializeValueOrGroup(TranslationValue value, TranslationValue targetValue, string key, DocCounter counter)
        {
            // A null value goes on to SerializeValue, which returns null for it.
            if (value != null && value.HasChildValues())
            {
                return SerializeGroup(value, targetValue, key, counter);
            }

            return SerializeValue(value, targetValue, key, counter);
        }

        private Unit SerializeValue(TranslationValue value, TranslationValue targetValue, string key, DocCounter counter)
        {
            if (value == null) return null;

            // Each unit gets exactly one resource, which matches what ExtractFromUnit requires
            // when the unit is read back.
            var unit = new Unit(counter.GetId("u"))
            {
                Name = key
            };

            unit.Resources.Add(
                GetSegment(value.Value, targetValue?.Value)
                );

            return unit;

        }

        /// <summary>
        /// SerializeValueOrGroup only calls this for values with children, so the exception below
        /// is reached only if a caller passes a leaf value.
        /// </summary>
        private Group SerializeGroup(TranslationValue value, TranslationValue targetValue, string key, DocCounter counter)
        {
            if (value == null) return null;

            Group group = new Group(counter.GetId("g"))
            {
                Name = key
            };

            if (value.HasChildValues())
            {
                foreach (var innerValue in value.InnerValues)
                {
                    // Null inner values are skipped here, while in SerializeProperty they reach
                    // SerializeValue, which returns null for them.
                    if (innerValue.Value != null)
                    {
                        var targetInner = targetValue.GetInnerValue(innerValue.Key);
                        var itm = SerializeValueOrGroup(innerValue.Value, targetInner, innerValue.Key, counter);
                        if (itm != null)
                        {
                            group.Containers.Add(itm);
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Can't serialize a group with no children");
            }

            return group;
        }

        /// <summary>
        /// Updates and returns the same job instance. Files whose id matches no node, and
        /// file-level containers that are not groups, are ignored, so the result is a success
        /// unless a step or ExtractFromUnit throws.
        /// </summary>
        public Attempt<TranslationJob> Deserialize(XliffDocument source, TranslationJob job, TranslationSerializerOptions options)
        {
            // reverse all the processing steps - it puts the source file back to 1:1
            // with the thjings we sent. 
            var preppedSource = PrepImport(source, options.CopyFromSource);

            foreach (var file in preppedSource.Files)
            {
                var fileId = file.Original.ExtractId();

                // Node ids are compared by their string form against the text extracted from
                // Original.
                var node = job.Nodes.FirstOrDefault(x => x.Id.ToString() == fileId);
                if (node != null)
                {
                    foreach (var container in file.Containers)
                    {
                        var documentGroup = container as Group;
                        if (documentGroup != null)
                        {
                            ProcessGroup(documentGroup, node);
                        }
                    }
                }
            }


            return Attempt<TranslationJob>.Succeed(job);
        }

        /// <summary>
        /// Tabs not found on the node are skipped whole. Only child groups, which are property
        /// groups, are processed, and any other container at this level is ignored.
        /// </summary>
        private void ProcessGroup(Group group, TranslationNode node)
        {
            // group is the tab name on the node
            var tab = node.Groups.FirstOrDefault(x => x.Name.IdMatches(group.Name));
            if (tab == null) return;

            foreach (var segment in group.Containers)
            {
                var propertyGroup = segment as Group;
                if (propertyGroup != null)
                {
                    ProcessPropertyGroup(propertyGroup, tab);
                }
            }
        }

        private void ProcessPropertyGroup(Group propertyGroup, TranslationPropertyGroup tab)
        {
            var property = tab.Properties.FirstOrDefault(x => x.Id.IdMatches(propertyGroup.Name));
            if (property == null) return;

            // For a keyed target, each child is matched to an inner value by the id in its name.
            // For a flat target, every child writes onto Target itself, so with several children
            // the last one wins.
            foreach (var unit in propertyGroup.Containers)
            {
                if (property.Target.HasChildValues())
                {
                    var key = unit.Name.ExtractId();
                    var value = property.Target.GetInnerValue(key);
                    if (value != null)
                    {
                        // The result is not stored back; the update still lands because
                        // DeserializeContainer sets Value and Translated on the object it
                        // receives.
                        value = DeserializeContainer(unit, value);
                    }
                }
                else
                {
                    property.Target = DeserializeContainer(unit, property.Target);
                }
            }
        }

        /// <summary>
        ///  i need to return a value because  it could be that we are 
        ///  loging at a segment and not a value - so its not about replacement 
        ///  it is about setting the segment. 
        /// </summary>
        private TranslationValue DeserializeContainer(TranslationContainer container, TranslationValue value)
        {
            // Groups recurse through their children by key, and keys with no matching inner value
            // are skipped.
            var group = container as Group;
            if (group != null)
            {
                // process group;
                foreach (var nested in group.Containers)
                {
                    var key = nested.Name.ExtractId();
                    var nestedValue = value.GetInnerValue(key);
                    if (nestedValue != null)
                    {
                        nestedValue = DeserializeContainer(nested, nestedValue);
                    }
                }
            }
            else
            {
                // A unit sets the value and marks it translated; any other container type leaves
                // the value unchanged.
                var unit = container as Unit;
                if (unit != null)
                {
                    value.Value = ExtractFromUnit(unit);
                    value.Translated = true;
                }
            }

            return value;
        }

        /// <summary>
        /// Requires at most one resource and exactly one target text element, and throws otherwise.
        /// Plain text and CDATA yield their text; any other element type yields an empty string.
        /// </summary>
        private string ExtractFromUnit(Unit unit)
        {
            if (unit.Resources.Count > 1)
            {
                throw new InvalidOperationException($"Multiple Segments - on Unit {unit.Name} [{unit.SelectorPath}]");
            }

            var segment = unit.Resources[0] as Segment;

            if (segment.Target == null || segment.Target.Text == null || segment.Target.Text.Count == 0)
            {
                throw new InvalidOperationException($"Missing <target> values - on Unit {unit.Name} [{unit.SelectorPath}]");
            }

            if (segment.Target.Text.Count > 1)
            {
                throw new InvalidOperationException($"Multiple target values - on Unit {unit.Name} [{unit.SelectorPath}]");
            }

            // do we have text in the segment.
            string output = string.Empty;

            var plainText = segment.Target.Text[0] as PlainText;
            if (plainText != null)
            {
                output = plainText.Text;
            }

            var cData = segment.Target.Text[0] as CDataTag;
            if (cData != null)
            {
                output = cData.Text;
            }

            return output;
        }



        /// <summary>
        /// Text that IsHtml recognises is wrapped in CDATA, so markup is carried as one text item
        /// rather than escaped characters. A null or empty target produces a segment with no target
        /// element.
        /// </summary>
        private Segment GetSegment(string sourceValue, string targetValue)
        {
            var segment = new Segment();


            if (sourceValue.IsHtml())
            {
                var source = new Localization.Xliff.OM.Core.Source();
                source.Text.Add(new CDataTag(sourceValue));
                segment.Source = source;
            }
            else
            {
                segment.Source = new Localization.Xliff.OM.Core.Source(sourceValue);
            }

            if (!String.IsNullOrEmpty(targetValue))
            {
                if (targetValue.IsHtml())
                {
                    var target = new Localization.Xliff.OM.Core.Target();
                    target.Text.Add(new CDataTag(targetValue));
                    segment.Target = target;
                }
                else
                {
                    segment.Target = new Localization.Xliff.OM.Core.Target(targetValue);
                }
            }

            return segment;
        }

        public XliffDocument ProcessExtract(XliffDocument document)
        {
            // This is the default extraction chain, and each step receives the previous step's
            // output in list order.
            var processingSteps = new List<IProcessingStep>()
            {
                new MacroProcessing(),
                new ParagraphSplitter(),
                new InlineCodeProcessing()
            };

            return ProcessExtract(document, processingSteps);
        }

        public XliffDocument ProcessExtract(XliffDocument document, IEnumerable<IProcessingStep> steps)
        {
            var processed = document;
            foreach (var processor in steps)
            {
                // Each step returns the document the next step works on.
                processed = processor.ExecuteExtraction(processed);
            }

            return processed;
        }

        public XliffDocument PrepImport(XliffDocument document, bool fromSource)
        {
            // The import chain runs whether or not SplitHtml was set on export. It includes a
            // SentenceSplitter merge that extraction never adds, and otherwise runs the extraction
            // steps in reverse order.
            var processingSteps = new List<IProcessingStep>()
            {
                new InlineCodeProcessing(),
                new SentenceSplitter(),
                new ParagraphSplitter(),
                new MacroProcessing()
            };

            if (fromSource)
            {
                // With fromSource, BlankTargetMerger runs ahead of every other merge step.
                processingSteps.Insert(0, new BlankTargetMerger());
            }

            return PrepImport(document, processingSteps);
        }

        public XliffDocument PrepImport(XliffDocument document, IEnumerable<IProcessingStep> steps)
        {
            var processed = document;
            foreach (var processor in steps)
            {
                // Merges run in sequence order, each one taking the document the previous step
                // returned.
                processed = processor.ExecuteMerge(processed);
            }

            return processed;
        }


    }
}
