/*
 * Converts translation jobs to and from XLIFF 2.0 documents through an intermediate Bundle of
 * Documents that hold nested property groups and leaf properties. Serialize builds one Document
 * per job node that has groups, turns tabs and properties into groups and leaves, prunes groups
 * and documents left empty, then hands the bundle to an extractor. Deserialize runs the reverse: a
 * merger rebuilds a Bundle from the XLIFF, and each document, tab and property is matched by id to
 * the job so leaf values can be written into its target values and marked translated. Both return
 * an Attempt that fails when nothing matches or no content remains.
 */
using Welvemex.TranslationManager.Core;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Serializers;
using Welvemex.TranslationManager.Serializers.Extensions;
using Welvemex.XliffLib;
using Welvemex.XliffLib.Model;
using Welvemex.XliffLib.Utils;
using Localization.Xliff.OM.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Serializers
{
    /// <summary>
    /// Holds no fields; each call creates its own merger, extractors and bundle.
    /// </summary>
    public class Xliff2Serializer : ITranslationSerializer<XliffDocument>
    {
        public string Name => "Xliff 2.0. Serializer";
        public string Format => "Xliff.2.0";

        public Attempt<TranslationJob> Deserialize(XliffDocument source, TranslationJob job, TranslationSerializerOptions options)
        {
            // With null options, copying from source is off.
            Merger merger = new DefaultMerger(options?.CopyFromSource ?? false);
            Bundle bundle = merger.Merge(source);

            var matched = false;

            foreach( var doc in bundle.Documents)
            {
                // Serialize names each document with AppendToId on the node id, and the ExtractId
                // result here is compared with each node's Id as text.
                var fileId = doc.SourceIdentifier.ExtractId();

                TranslationNode node = job.Nodes.FirstOrDefault(x => x.Id.ToString() == fileId);
                // A document with no matching node is skipped; only the matched flag reports a
                // file that matches nothing.
                if (node != null)
                {
                    foreach( var container in doc.Containers)
                    {
                        // effectively a content tab (property group)

                        var fileTab = container as PropertyGroup;
                        if (fileTab != null)
                        {
                            var tab = node.Groups.FirstOrDefault(x => x.Name.IdMatches(fileTab.Name));
                            if (tab != null)
                            {
                                foreach (var fileProperty in fileTab.Containers)
                                {
                                    var fileTranslationProperty = fileProperty as PropertyGroup;
                                    if (fileTranslationProperty != null)
                                    {
                                        // Set before the property lookup below, so the job counts
                                        // as matched even when none of the tab's properties is
                                        // found and no value is written.
                                        matched = true;


                                        // got a group - may be a simple property, or a complex one with
                                        // nested properties in it.
                                        var translationProperty = tab.Properties.FirstOrDefault(x => x.Id.IdMatches(fileProperty.Name));
                                        if (translationProperty == null)
                                            continue;

                                        foreach (var fileNestedProperty in fileTranslationProperty.Containers)
                                        {
                                            // A multi-part target is filled piece by piece: the
                                            // nested container's name yields an id that selects
                                            // the inner value to update, and pieces with no inner
                                            // value of that id are ignored.
                                            if (translationProperty.Target.HasChildValues())
                                            {
                                                var pid = fileNestedProperty.Name.ExtractId();
                                                var targetValue = translationProperty.Target.GetInnerValue(pid);
                                                if (targetValue != null)
                                                {
                                                    targetValue = DeserializeContainer(fileNestedProperty, targetValue);
                                                }
                                            }
                                            else
                                            {
                                                // A single-value target takes each nested container
                                                // in turn, so when several leaves are present the
                                                // last one's text is the one left in Target.
                                                translationProperty.Target = DeserializeContainer(fileNestedProperty, translationProperty.Target);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }



            }

            if (matched)
                return Attempt<TranslationJob>.Succeed(job);

            // The failed Attempt still carries the job and names its Id in the message.
            return Attempt<TranslationJob>.Fail(job, new Exception(string.Format("No matching Id elements found in file, this file might not be for this Translation Job ({0})", job.Id)) );
        }

        /// <summary>
        ///  deserialize a container - if its a multi - then this is a recurse.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="value"></param>
        private TranslationValue DeserializeContainer(PropertyContainer container, TranslationValue value)
        {
            // A leaf copies its text into the value and flags it translated.
            var property = container as Property;
            if (property != null)
            {
                value.Value = property.Value;
                value.Translated = true;
                return value;
            }

            // A group changes nothing at its own level; it recurses into each child whose
            // extracted id names an inner value of this value and drops the others.
            var group = container as PropertyGroup;
            if (group != null)
            {
                // does the nested property have values?
                foreach (var nested in group.Containers)
                {
                    // get the id and then recurseive call 
                    var id = nested.Name.ExtractId();
                    var nestedValue = value.GetInnerValue(id);
                    if (nestedValue != null)
                    {
                        nestedValue = DeserializeContainer(nested, nestedValue);
                    }
                }
            }
            // A container that is neither a Property nor a PropertyGroup leaves the value
            // untouched.
            return value;
        }

        /// <summary>
        ///  Serializes a translation job into a XLIFF new document
        /// </summary>
        /// <param name="job"></param>
        /// <param name="sourceCulture"></param>
        /// <param name="targetCulture"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public Attempt<XliffDocument> Serialize(TranslationJob job, string sourceCulture, string targetCulture, TranslationSerializerOptions options)
        {
            var bundle = new Bundle();

            foreach (TranslationNode node in job.Nodes)
            {
                // Nodes without groups produce no document at all.
                if (node.Groups.Count > 0 )
                {
                    // Deserialize finds the node again through this identifier.
                    var document = new Document { SourceIdentifier = node.Id.AppendToId(node.MasterNodeName) };

                    foreach (var nodeGroup in node.Groups)
                    {
                        // The group is added even if every property serializes to null;
                        // RemoveEmptyGroups prunes it afterwards.
                        var group = new PropertyGroup(nodeGroup.Name);

                        foreach (var nodeProperty in nodeGroup.Properties)
                        {
                            // Unlike Deserialize, this method reads options without a null check,
                            // so callers must pass one.
                            var serialized = SerializeProperty(nodeProperty, options.RemoveBlanks);
                            if (serialized != null)
                            {
                                group.Containers.Add(serialized);
                            }
                        }

                        // add the group to the document
                        document.Containers.Add(group);
                    }

                    bundle.Documents.Add(document);
                }
            }

            // Pruning runs before the emptiness check, so a job whose values all had no source, or
            // were blank with RemoveBlanks set, fails instead of producing an empty file.
            RemoveEmptyGroups(bundle);

            if (bundle.Documents.Any())
            {
                var xliffProcessingOptions = new XliffProcessingOptions();
                if (options.AddtionalInlineCodes != null && options.AddtionalInlineCodes.Count > 0)
                {
                    // Each extra inline code keeps its key and has its value converted with
                    // ToInlineCodeType.
                    xliffProcessingOptions.AdditionalInlineTypes = options.AddtionalInlineCodes.ToDictionary( k => k.Key, v => v.Value.ToInlineCodeType());
                }

                
                return Attempt<XliffDocument>.Succeed(Extract(bundle, sourceCulture, targetCulture, options.SplitHtml, xliffProcessingOptions ));
            }
            else
            {
                return Attempt<XliffDocument>.Fail(new Exception("Translation Job contains no content nodes; cannot create XLIFF file."));
            }
        }

        private XliffDocument Extract(Bundle bundle, string sourceLanguage, string targetLanguage, bool split, XliffProcessingOptions options)
        {
            
            // Only the splitting DefaultExtractor receives the processing options, so additional
            // inline codes take effect only when SplitHtml is set.
            if (split)
                return new DefaultExtractor().Extract(bundle, sourceLanguage, targetLanguage, options);

            return new SimpleExtractor().Extract(bundle, sourceLanguage, targetLanguage);
        }

        private PropertyGroup SerializeProperty( TranslationProperty property, bool removeBlanks )
        {
            // A property with no source is left out of its tab.
            if (property.Source == null)
                return null;

            // The group name combines the property id with its alias; Deserialize matches it
            // against the property Id through IdMatches.
            PropertyGroup propertyGroup  = new PropertyGroup(property.Id.AppendToId( property.Alias));

            if (property.Source.HasChildValues())
            {
                // multi part property
                foreach ( var item in property.Source.InnerValues)
                {
                    // Each part keeps its inner-value key as its container name, which Deserialize
                    // later turns back into the id passed to GetInnerValue.
                    var child = SerializeValueOrGroup(item.Value, item.Key, removeBlanks);
                    if (child != null)
                    {
                        propertyGroup.Containers.Add(child);
                    }
                }
            }
            else
            {
                // its a single property 
                var child = SerializeValue(property.Source, property.Id.AppendToId(property.Source.EditorAlias), removeBlanks);
                // The single leaf is named from the property id and the source's editor alias; if
                // RemoveBlanks drops it, the group stays empty and is pruned later.
                if (child != null)
                {
                    propertyGroup.Containers.Add(child);
                }
            }

            return propertyGroup;
        }

        private PropertyGroup SerializeGroup(TranslationValue value, string key, bool removeBlanks)
        {
            if (value == null)
                return null;

            var group = new PropertyGroup(key);

            if (value.HasChildValues())
            {
                foreach( var child in value.InnerValues)
                {
                    // Null children are skipped, so they leave no container.
                    if (child.Value != null)
                    {
                        var container = SerializeValueOrGroup(child.Value, child.Key, removeBlanks);
                        if( container != null )
                        {
                            group.Containers.Add(container);
                        }
                    }
                }
            }
            else
            {
                // SerializeValueOrGroup calls this only after HasChildValues returned true, so
                // that path never reaches the throw.
                throw new Exception("Can't serialize group with no children");
            }

            return group;
        }

        private PropertyContainer SerializeValueOrGroup(TranslationValue value, string key, bool removeBlanks)
        {
            // A null value goes on to SerializeValue, which returns null for it.
            if (value != null && value.HasChildValues())
            {
                // Recursion between this method and SerializeGroup follows the nesting of
                // InnerValues to any depth.
                return SerializeGroup(value, key, removeBlanks);
            }

            // its just a simple thing
            return SerializeValue(value, key, removeBlanks );
        }

        /// <summary>
        ///  serializes a 'single' property bit, returns null if empty value and removeblanks is selected.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <param name="removeBlanks"></param>
        /// <returns></returns>
        private PropertyContainer SerializeValue(TranslationValue value, string key, bool removeBlanks)
        {
            // With removeBlanks true, a value of "   " yields null and is dropped; with it false
            // the same value becomes a Property holding the spaces.
            if (value == null || (removeBlanks && string.IsNullOrWhiteSpace(value.Value)))
                return null;
            
            return new Property(key, value.Value);
        }

        private void RemoveEmptyGroups(Bundle bundle)
        {
            // Only group containers are pruned; any other container at the top level is kept as it
            // is.
            foreach (var document in bundle.Documents)
            {
                List<PropertyContainer> toRemove = new List<PropertyContainer>();
                foreach (var container in document.Containers)
                {
                    var group = container as PropertyGroup;
                    if (group != null)
                    { 
                        RemoveEmptyGroups(group);

                        if (!HasContainers(group))
                            toRemove.Add(group);
                    }
                }

                // Removals wait until the loop ends so the container collection is not changed
                // while it is being enumerated.
                foreach (var container in toRemove)
                {
                    document.Containers.Remove(container);
                }
            }

            // Documents left with no containers are dropped, which can empty the bundle and make
            // Serialize fail.
            bundle.Documents.RemoveAll(x => x.Containers.Count == 0);
        }

        private bool HasContainers( PropertyGroup group)
        {
            // A null container list counts as empty.
            return (group.Containers != null && group.Containers.Count > 0);
        }

        /// <summary>
        /// Pruning is depth-first: if group A holds B and B holds only an empty C, C is removed
        /// from B, B, now empty, is removed from A, and the caller then removes A.
        /// </summary>
        private void RemoveEmptyGroups(PropertyGroup group)
        {
            if (group.Containers != null && group.Containers.Count > 0)
            {
                List<PropertyContainer> toRemove = new List<PropertyContainer>();
                foreach (var container in group.Containers)
                {
                    var subGroup = container as PropertyGroup;
                    if (subGroup != null)
                    {
                        // A subgroup is recursed into when it has children, and is removed when
                        // it is empty, also when the removals inside it left it so.
                        if (HasContainers(subGroup))
                            RemoveEmptyGroups(subGroup);

                        if (!HasContainers(subGroup))
                            toRemove.Add(container);
                    }
                }

                foreach (var container in toRemove)
                {
                    group.Containers.Remove(container);
                }
            }
        }
    }
}
