/*
 * Turns a TranslationJob into an Xliff 1.2 document and reads translated text back into the same
 * job. Serialize builds one file whose body has a group per node, a tab group inside it for each
 * of the node's groups, and per property a group holding trans-units, with nested groups for
 * values that have child values. Every id is a key plus "_" plus a running counter. Deserialize
 * strips that suffix to match groups back to node ids, tab names and property ids, then writes
 * each unit's target text into the matching property's Target value.
 */
using Welvemex.TranslationManager.Core;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Serializers;
using Welvemex.XliffLib;
using Welvemex.XliffLib.Xliff12.NuModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Serializers
{
    public class NuXliff12Serializer
        : ITranslationSerializer<Xliff12Document>
    {
        /// <summary>
        /// Running number appended to every group and unit id. It is incremented before each id is
        /// built, so a fresh instance's first id ends in "_1". Nothing here resets it, so ids keep
        /// growing across Serialize calls on the same instance.
        /// </summary>
        public int itemCounter;
        public string Name
        {
            get { return "Xliff 1.2 Serializer"; }
        }

        public string Format
        {
            get { return "xliff.1.2"; }
        }

        #region Deserialize 
        /// <summary>
        ///  returns a translation Job object from an Xliff File that has been returned
        ///  from a translator. 
        /// </summary>
        /// <param name="source">the Xliff File deserialized</param>
        /// <param name="job">the translation job to update</param>
        /// <param name="options">options for deserilaziation</param>
        /// <returns></returns>
        public Attempt<TranslationJob> Deserialize(Xliff12Document source, TranslationJob job, TranslationSerializerOptions options)
        {
            // A null document gives a failed attempt rather than an exception.
            if (source == null)
            {
                return Attempt<TranslationJob>.Fail(new KeyNotFoundException("source"));
            }

            // Set only when at least one property group is matched, so a file with valid headers
            // but no matching content still makes the call fail.
            var hasData = false;

            foreach (var file in source.Files)
            {
                // Files for another job, or with other languages when LanguagesMustMatch is set,
                // are skipped without error.
                if (IsValidFileForJob(file, job, options.LanguagesMustMatch))
                {

                    // find the groups - there should be `one` group per node. 
                    foreach (var node in file.Body.Groups)
                    {
                        // get the node id, 
                        var nodeId = GetItemId(node.Id);
                        if (!string.IsNullOrWhiteSpace(nodeId))
                        {
                            // find the node in the Job
                            var jobNode = job.Nodes.FirstOrDefault(x => x.Id.ToString() == nodeId);

                            // update the node 
                            if (jobNode != null)
                            {
                                // Only Group children of a node are read as tabs; any trans-unit
                                // placed directly under a node is ignored.
                                foreach (var tab in node.Resources.Where(x=> x is Group).Cast<Group>())
                                {
                                    // A tab id such as "Content_2" becomes "Content" and is
                                    // matched to the job's tab names ignoring case.
                                    var fileTabId = GetItemId(tab.Id);

                                    var templateTab = jobNode.Groups.FirstOrDefault(x => x.Name.InvariantEquals(fileTabId));
                                    if (templateTab != null)
                                    {
                                        foreach (var propertyGroup in tab.Resources.Where(x => x is Group).Cast<Group>())
                                        {

                                            var propertyId = GetItemId(propertyGroup.Id);
                                            // Property ids are compared as strings, e.g. the file
                                            // id "1234_7" is stripped to "1234" and compared with
                                            // Id.ToString().
                                            var templateProperty = templateTab.Properties.FirstOrDefault(x => x.Id.ToString() == propertyId);

                                            if (templateProperty != null)
                                            {
                                                // Set before the group is read, so a matched
                                                // property counts as data even if its group holds no
                                                // usable unit.
                                                hasData = true;
                                                // The translated text is written into the property's
                                                // Target value; the returned value is not used here.
                                                DeserializeGroup(propertyGroup, templateProperty.Target);
                                            }

                                        }

                                    }
                                }
                            }
                        }
                    }
                }

            }

            if (hasData)
            {
                return Attempt<TranslationJob>.Succeed(job);
            }

            // The failure message carries the job id to help tell which job the file was checked
            // against.
            return Attempt<TranslationJob>.Fail(new Exception($"No Matching items found in the file. This file maynot be for this Translation Job ({job.Id})"));
        }


        /// <summary>
        /// Returns the target text of a unit. When the target element is absent, source text is
        /// used only if the flag is set; both callers here pass false, so a missing target throws
        /// an XliffParserException naming the unit id.
        /// </summary>
        private string DeserializeTransUnit(TransUnit unit, bool useSourceIfTargetMissing = false)
        {
            if (unit.Target == null)
            {
                // no target element - happens with trados. 
                if (useSourceIfTargetMissing)
                {
                    return unit.Source.Value;
                }

                throw new XliffParserException(unit.Id, $"The file is missing a `target` value at Unit {unit.Id}");
            }

            return unit.Target.Value;
        }

        /// <summary>
        /// Walks a group recursively, mirroring SerializeTranslationGroups: nested groups map to
        /// inner values by their stripped id, and trans-units either fill an inner value, when the
        /// value has children, or the value itself.
        /// </summary>
        private TranslationValue DeserializeGroup(Group group, TranslationValue value)
        {

            // for each of the transUnit in the group.
            foreach (var item in group.Resources)
            {
                if (item is Group innerGroup)
                {
                    var innerGroupId = GetItemId(innerGroup.Id);
                    // When no inner value has this id, the nested group is skipped, yet the parent
                    // is still marked translated below.
                    var groupValue = value.GetInnerValue(innerGroupId);
                    if (groupValue != null)
                    {
                        groupValue = DeserializeGroup(innerGroup, groupValue);
                        groupValue.Translated = true;
                    }
                    value.Translated = true;
                    continue;
                }

                if (item is TransUnit transUnit)
                {
                    // A value with children takes each unit by its stripped id; a leaf value takes
                    // every unit's text in turn, so with several units the last one wins.
                    if (value.HasChildValues())
                    {
                        var transUnitId = GetItemId(transUnit.Id);
                        var innerValue = value.GetInnerValue(transUnitId);
                        if (innerValue != null)
                        {
                            innerValue.Value = DeserializeTransUnit(transUnit, false);
                            innerValue.Translated = true;
                        }
                    }
                    else
                    {
                        value.Value = DeserializeTransUnit(transUnit, false);
                    }

                    // The value is marked translated after any trans-unit, even one whose id
                    // matched no inner value.
                    value.Translated = true;
                }
            }

            return value;
        }


        /// <summary>
        /// Accepts a file only when it names this job and has a body; languages, when checked, must
        /// equal the job cultures' Name strings exactly, e.g. "en-GB".
        /// </summary>
        private bool IsValidFileForJob(XliffFile file, TranslationJob job, bool matchLanguage = true)
        {
            if (matchLanguage)
            {
                // words checked - this is for us. 
                if (file.SourceLanguage == null || file.SourceLanguage != job.SourceCulture.Name)
                {
                    return false;
                }

                if (file.TargetLanguage == null || file.TargetLanguage != job.TargetCulture.Name)
                {
                    return false;
                }
            }

            // Original must be the job id string, the same value Serialize writes into each file.
            if (file.Original == null | file.Original != job.Id.ToString())
            {
                return false;
            }

            // A missing body is rejected so that Deserialize can read file.Body.Groups without a
            // null check.
            if (file.Body == null)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Cuts the last "_" and everything after it: "1234_5" gives "1234" and "my_alias_12" gives
        /// "my_alias", so aliases with underscores survive. A value with no underscore is returned
        /// unchanged.
        /// </summary>
        private string GetItemId(string value)
        {
            if (value.IndexOf('_') != -1)
            {
                return value.Substring(0, value.LastIndexOf('_'));
            }

            return value;
        }
        #endregion


        #region Serialize
        public Attempt<Xliff12Document> Serialize(TranslationJob job, string sourceCulture, string targetCulture, TranslationSerializerOptions options)
        {
            var file = new Xliff12Document();
            file.Files = new List<XliffFile>();

            // One file holds the whole job; Original carries the job id, which IsValidFileForJob
            // checks when the file comes back.
            var xliffFile = new XliffFile()
            {
                SourceLanguage = sourceCulture,
                TargetLanguage = targetCulture,
                Original = job.Id.ToString(),
                Date = DateTime.Now,
                Datatype = "html",
                Body = new Body()
                {
                    Groups = new List<Group>()
                }
            };


            foreach (var node in job.Nodes)
            {
                itemCounter++;
                // The node group id is the node id plus the counter, e.g. node 1050 on a fresh
                // instance gives "1050_1"; its resname is the master node name.
                var nodeGroup = CreateGroup(node.Id.ToString(), node.MasterNodeName, itemCounter);

                foreach (var tab in node.Groups)
                {
                    itemCounter++;
                    // The tab id is built from the tab name, which is what Deserialize matches
                    // against tab names.
                    var tabGroup = CreateGroup(tab.Name, tab.Name, itemCounter);

                    foreach (var tabProperty in tab.Properties)
                    {
                        var propertyGroup = SerializeProperty(tabProperty);
                        if (propertyGroup != null)
                        {
                            tabGroup.Resources.Add(propertyGroup);
                        }
                    }

                    // A tab group is added even when none of its properties produced content.
                    nodeGroup.Resources.Add(tabGroup);
                }

                xliffFile.Body.Groups.Add(nodeGroup);
            }

            file.Files.Add(xliffFile);


            return Attempt<Xliff12Document>.Succeed(file);
        }


        private Group CreateGroup(string alias, string name, int counter)
        {
            return new Group()
            {
                Id = $"{alias}_{counter}",
                Resname = name,
                Resources = new List<BaseUnit>()
            };
        }

        private Group SerializeProperty(TranslationProperty property)
        {
            return SerializeTranslationGroups(property.Id.ToString(), property.Alias, property.Source);
        }

        /// <summary>
        /// Builds one group for a value and fills it with units or nested groups. The counter is
        /// raised before the children are built, so a group's number is lower than its children's.
        /// </summary>
        private Group SerializeTranslationGroups(string key, string groupName, TranslationValue sourceValue)
        {
            itemCounter++;

            var group = CreateGroup(key, groupName, itemCounter);

            if (sourceValue.HasChildValues())
            {
                // Child values that are null are skipped; children with their own children become
                // nested groups keyed by the child key, and leaves become units.
                foreach (var childValue in sourceValue.InnerValues)
                {
                    if (childValue.Value == null)
                        continue;

                    if (childValue.Value.HasChildValues())
                    {
                        // The nested group's resname is the child's editor alias rather than a
                        // property alias.
                        var childGroup = SerializeTranslationGroups(childValue.Key, childValue.Value.EditorAlias, childValue.Value);
                        if (childGroup != null)
                        {
                            group.Resources.Add(childGroup);
                        }
                    }
                    else
                    {
                        var childUnit = SerializeTranslationUnit(childValue.Value, childValue.Key);
                        if (childUnit != null)
                        {
                            group.Resources.Add(childUnit);
                        }
                    }
                }
            }
            else
            {
                // A leaf value becomes a single unit keyed by the same id as its group, e.g.
                // property 7 gives group "7_4" and unit "7_5" when the counter starts at 3.
                var childUnit = SerializeTranslationUnit(sourceValue, key);
                if (childUnit != null)
                {
                    group.Resources.Add(childUnit);
                }
            }

            return group;
        }

        private TransUnit SerializeTranslationUnit(TranslationValue sourceValue, string key)
        {
            // Empty or whitespace values produce no unit and do not advance the counter.
            if (string.IsNullOrWhiteSpace(sourceValue.Value)) return null;

            // HTML-editor values are marked with datatype "Html"; others get no datatype.
            return CreateUnit(key, sourceValue.Value, sourceValue.EditorAlias,
                            sourceValue.HtmlControl ? "Html" : string.Empty);
        }

        private TransUnit CreateUnit(string key, string sourceValue, string alias, string resourceType)
        {
            // Shares the counter with groups, so unit and group numbers never repeat within one
            // instance.
            itemCounter++;

            var unit = new TransUnit()
            {
                Id = $"{key}_{itemCounter}",
                Source = new ValueGroup(sourceValue)
            };

            // Resname and datatype are left unset when blank, so those attributes stay off the
            // unit.
            if (!string.IsNullOrWhiteSpace(alias))
            {
                unit.Resname = alias;
            }

            if (!string.IsNullOrWhiteSpace(resourceType))
            {
                unit.Datatype = resourceType;
            }


            return unit;
        }

        #endregion



    }
}
