/*
 * Converts a translation job to and from an XLIFF 1.2 document. Serialize builds one file tagged
 * with the job id and the two languages, and nests a group per node, a group per property group
 * (tab) inside it, and a group per property holding child groups or trans units for the property's
 * source value. Deserialize walks the same nesting in an incoming document, matches each level
 * back to the job by the id prefix before the last underscore, and writes target text into each
 * matched property's Target value. Every group and unit id gets a suffix from the shared
 * itemCounter, which keeps rising across Serialize calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;

using Umbraco.Core.Logging;
using Umbraco.Core.IO;
using Umbraco.Core;

using Welvemex.XliffLib;
using Welvemex.XliffLib.Xliff12;

using Welvemex.XliffLib.Xliff12.NuModels;

namespace Welvemex.TranslationManager.Core.Serializers
{
    public class NuXliff12Serializer : IJobSerializer<Xliff12Document>
    {
        public string Name
        {
            get { return "Xliff 1.2 Serlializer"; }
        }

        public string Format
        {
            get { return "xliff.1.2"; }
        }

        /// <summary>
        /// Running suffix for ids, incremented before each group and unit is created and never
        /// reset here, so a second Serialize on the same instance continues numbering where the
        /// first stopped. Deserialize does not depend on its value because GetItemId strips the
        /// suffix.
        /// </summary>
        public int itemCounter;

        private readonly ILogger logger;

        public NuXliff12Serializer(ILogger logger)
        {
            this.logger = logger;
        }

        #region Serialize
        #region Deserialize

        /// <summary>
        /// Changes the passed job in place and returns it. useSourceIfTargetMissing lets a unit
        /// with no target fall back to its source text. With matchLanguages off, IsValidFileForJob
        /// skips the culture checks but still checks the job id and body.
        /// </summary>
        public TranslationAttempt<TranslationJob> Deserialize(Xliff12Document source, TranslationJob job, Boolean useSourceIfTargetMissing = false, Boolean matchLanguages = true)
        {
            if (source == null)
            {
                logger.Warn<Xliff12Serializer>("Source is null - so we can't check this?");
                return TranslationAttempt<TranslationJob>.Fail(new TranslationError("Source is null"));
            }

            // is the any work in here that applies to this job? (flag we set if we find a node to work on)
            Boolean gotNodes = false;

            try
            {
                // loop the files in this document. 
                foreach (XliffFile file in source.Files)
                {
                    // Files for another job, for other cultures or with no body are skipped rather
                    // than failed, so a document with several files can still apply its matching
                    // one.
                    if (!IsValidFileForJob(file, job, matchLanguages))
                    {
                        logger.Warn<Xliff12Serializer>("Source file doesn't seem to be for this job");
                        continue;
                    }

                    logger.Debug<Xliff12Serializer>("File: {0}", () => file.Original);
                
                    foreach (Group fileNode in file.Body.Groups)
                    {
                        // Node groups were written as '<node id>_<counter>', so only the prefix is
                        // compared with the node's Id.
                        var nodeId = GetItemId(fileNode.Id);

                        // sanity check that we have a node id...
                        if (String.IsNullOrWhiteSpace(nodeId))
                        {
                            logger.Warn<Xliff12Serializer>("Node Id cannt be extracted from {0}", () => fileNode.Id);
                            continue;
                        }

                        logger.Debug<Xliff12Serializer>("FileNode: {0}", () => nodeId);

                        // Matching uses the string form of the Id, so the prefix must equal
                        // Id.ToString() exactly.
                        var node = job.Nodes.FirstOrDefault(x => x.Id.ToString() == nodeId);
                        if (node == null)
                        {
                            logger.Warn<Xliff12Serializer>("Node with Id {0} cannot be found in job", () => nodeId);
                            continue;
                        }

                        foreach (Group fileTab in fileNode.Resources.Where(x => x is Group).Cast<Group>())
                        {
                            var fileTabId = GetItemId(fileTab.Id);
                        
                            // Tabs are matched by name ignoring case, because Serialize used the
                            // tab name as the group's alias.
                            var tab = node.Groups.FirstOrDefault(x => String.Equals(x.Name, fileTabId, StringComparison.InvariantCultureIgnoreCase));
                            if (tab == null)
                            {
                                logger.Warn<Xliff12Serializer>("Cannot find property group : {0} in node", () => fileTabId);
                                continue;
                            }

                            logger.Debug<Xliff12Serializer>("Tab: {0}", () => fileTabId);

                            foreach (Group fileProperty in fileTab.Resources.Where(x => x is Group).Cast<Group>())
                            {
                                var propertyId = GetItemId(fileProperty.Id);

                                var prop = tab.Properties.FirstOrDefault(x => x.Id.ToString() == propertyId);
                                if (prop == null)
                                {
                                    logger.Warn<Xliff12Serializer>("Cannot find property {0} in group", () => propertyId);
                                    continue;
                                }

                                logger.Debug<Xliff12Serializer>("Property: {0}", () => prop.Alias);

                                // Set as soon as one property matches, even if its group holds no
                                // units; this flag decides between the success result and the
                                // warning result below.
                                gotNodes = true;
                                DeserializeGroup(fileProperty, prop.Target, useSourceIfTargetMissing);
                               
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                // A trans unit with no target, and no source fallback, fails the import.
                return TranslationAttempt<TranslationJob>.Fail(new TranslationError(ex));
            }
            
            // When nothing matched, the job is still returned as Result but with an Error set,
            // unlike the Fail returned for a null source or a missing target.
            if (gotNodes)
                return TranslationAttempt<TranslationJob>.Succeed(job);
            else
                return new TranslationAttempt<TranslationJob> { Result = job, Error = new TranslationError("No items where found in file that applied to this job or set of nodes") };
           
           
        }

        /// <summary>
        /// Copies translated text from an XLIFF group into value and returns that same value.
        /// Nested groups are matched to inner values by id prefix and handled recursively. Trans
        /// units go into the matching inner value when value has children, or into value itself
        /// when it is flat. Ids with no matching inner value are ignored.
        /// </summary>
        TranslationValue DeserializeGroup(Group group, TranslationValue value, Boolean useSourceIfTargetMissing)
        {
            logger.Debug<Xliff12Serializer>("DeserializeGroup: {0} {1}", () => group.Id, () => value.DisplayName);

            foreach (BaseUnit unit in group.Resources)
            {
                // process the unit.
                if (unit is Group)
                {
                    // so if we get a group - we know we are in something in the innervalues - because they are all named 
                    // in the groups. 
                    var id = GetItemId(((Group)unit).Id);

                    var item = value.GetInnerValue(id);
                    
                    if (item != null)
                    {
                        item = DeserializeGroup((Group)unit, item, useSourceIfTargetMissing);
                        
                        item.Translated = true;
                    }

                    // The parent is marked translated whenever it holds a nested group, even when
                    // no inner value matched that group's id.
                    value.Translated = true;
                }
                else if (unit is TransUnit)
                {
                    // if we have innervalues - them we need to pull out the part of the xml
                    // otherwise we are a flat item - set as is.

                    if (value.HasChildValues())
                    {
                        var id = GetItemId(((TransUnit)unit).Id);

                        var item = value.GetInnerValue(id);
                        if (item != null)
                        {
                            item.Value = DeserializeTransUnit((TransUnit)unit, useSourceIfTargetMissing);
                            item.Translated = true;
                        }
                        
                    }
                    else
                    {
                        // For a flat value with several units, each one overwrites the last, so
                        // the final unit's text wins.
                        value.Value = DeserializeTransUnit((TransUnit)unit, useSourceIfTargetMissing);
                        value.Translated = true;
                    }


                }
            }
            
            return value;
        }

        /// <summary>
        /// Returns the target text. When there is no target and fallback is on, it returns the
        /// source text instead.
        /// </summary>
        String DeserializeTransUnit(TransUnit unit, Boolean useSourceIfTargetMissing)
        {
            logger.Debug<Xliff12Serializer>("DeserializeTransUnit: {0}", () => unit.Id);

            if (unit.Target == null)
            {
                if (useSourceIfTargetMissing && unit.Source != null)
                {
                    logger.Debug<Xliff12Serializer>("Returning Source: {0}", () => unit.Source.Value);
                    return unit.Source.Value;
                }

                // Without a target, and when source fallback is off, Deserialize returns a failed
                // attempt; values read before this unit are already written into the job.
                throw new ArgumentNullException("No Target Value");
            }

            logger.Debug<Xliff12Serializer>("Returning: {0}", () => unit.Target.Value);
            return unit.Target.Value;
        }

        /// <summary>
        /// Strips the counter suffix added by CreateGroup and CreateUnit. For example, '1234_7'
        /// gives '1234', and 'my_tab_12' gives 'my_tab' because only the last underscore splits. A
        /// value with no underscore is returned whole.
        /// </summary>
        String GetItemId(String value)
        {
            if (value.IndexOf('_') != -1)
            {
                return value.Substring(0, value.LastIndexOf('_'));
            }

            return value;
        }

        /// <summary>
        /// A file applies only if its Original equals the job id string, it has a body, and, when
        /// matchLanguages is set, both of its languages equal the job's culture names exactly.
        /// </summary>
        Boolean IsValidFileForJob(XliffFile file, TranslationJob job, Boolean matchLanguages)
        {
            // is this the right culture?
            if (matchLanguages)
            {
                if (file.SourceLanguage == null || file.SourceLanguage != job.SourceCulture.Name)
                {
                    logger.Warn<Xliff12Serializer>("The File Source Culture does not match the culture of the job");
                    return false;
                }

                if (file.TargetLanguage == null || file.TargetLanguage != job.TargetCulture.Name)
                {
                    logger.Warn<Xliff12Serializer>("The file target culture does not match the culture of the job");
                    return false;
                }
            }

            // is the source id the same as the job id
            var jobId = file.Original;
            if (jobId == null || jobId != job.Id.ToString())
            {
                logger.Warn<Xliff12Serializer>("The file id of {0} does not match the job id {1}", () => jobId, () => job.Id);
                return false;
            }

            // if we don't have a body - we can't go on?
            if (file.Body == null)
            {
                logger.Warn<Xliff12Serializer>("The File has no body element for us to process");
                return false;
            }

            return true;
        }



        #endregion

        #region Serialize

        /// <summary>
        /// Builds a document with a single file, writing sourceLang and targetLang as given. Trace
        /// for one node with one tab holding one flat property, starting from itemCounter 0: node
        /// group 'nodeId_1', tab group 'TabName_2', property group 'propId_3', and its trans unit
        /// 'propId_4'.
        /// </summary>
        public TranslationAttempt<Xliff12Document> Serialize(TranslationJob job, String sourceLang, String targetLang, Boolean splitHtml)
        {
            Xliff12Document mainDocument = new Xliff12Document
            {
                Files = new List<XliffFile>(),
            };

            var file = new XliffFile
            {
                SourceLanguage = sourceLang,
                TargetLanguage = targetLang,
                Original = job.Id.ToString(),
                Date = DateTime.Now,
                Datatype = "html",
                Body = new Body
                {
                    Groups = new List<Group>()
                }
            };

            foreach (TranslationNode groupNode in job.Nodes)
            {
                itemCounter++;

                var group = CreateGroup(groupNode.Id.ToString(), groupNode.MasterNodeName, itemCounter);

                foreach (TranslationPropertyGroup tabGroup in groupNode.Groups)
                {
                    itemCounter++;

                    var tabGroupUnit = CreateGroup(tabGroup.Name, tabGroup.Name, itemCounter);

                    foreach (TranslationProperty property in tabGroup.Properties)
                    {
                        var value = SerializeProperty(property);

                        if (value != null)
                        {
                            tabGroupUnit.Resources.Add(value);
                        }
                        
                    }

                    // A tab with no properties still yields an empty group.
                    group.Resources.Add(tabGroupUnit);
                }

                file.Body.Groups.Add(group);
            }

            mainDocument.Files.Add(file);

            return TranslationAttempt<Xliff12Document>.Succeed(mainDocument);
        }

        private Group SerializeProperty(TranslationProperty property)
        {
            return SerializeTranslationGroups(property.Id.ToString(), property.Alias, property.Source);
        }


        /// <summary>
        /// Maps a source value to a group keyed by key. An inner value with its own children
        /// becomes a nested group named by its editor alias, a flat inner value becomes a unit, and
        /// a value with no children becomes a single unit under the group. Values with empty or
        /// whitespace text yield no unit, so the group can come back empty but never null.
        /// </summary>
        Group SerializeTranslationGroups(String key, String groupName, TranslationValue sourceValue)
        {
            itemCounter++;

            var group = CreateGroup(key, groupName, itemCounter);

            if (sourceValue.HasChildValues())
            {
                foreach (var kvp in sourceValue.InnerValues)
                {
                    if (kvp.Value.HasChildValues())
                    {
                        // it's a group!!
                        var childGroup = SerializeTranslationGroups(kvp.Key, kvp.Value.EditorAlias, kvp.Value);
                        if (childGroup != null)
                        {
                            group.Resources.Add(childGroup);
                        }
                    }
                    else
                    {
                        var childUnit = SerializeTranslationUnit(kvp.Value, kvp.Key);
                        if (childUnit != null)
                        {
                            group.Resources.Add(childUnit);
                        }
                    }
                }
            }
            else
            {
                var unit = SerializeTranslationUnit(sourceValue, key);
                if (unit != null)
                {
                    group.Resources.Add(unit);
                }
            }

            return group;
        }

        /// <summary>
        /// The unit gets Datatype 'Html' when the value comes from an HTML control; otherwise no
        /// datatype is set.
        /// </summary>
        private TransUnit SerializeTranslationUnit(TranslationValue value, String keyValue)
        {
            if (String.IsNullOrWhiteSpace(value.Value))
            {
                return null;
            }

            return CreateUnit(keyValue, value.Value, value.EditorAlias, value.HtmlControl ? "Html" : String.Empty);
        }
        #endregion
        #endregion

        private Group CreateGroup(String alias, String name, int counter)
        {
            return new Group
            {
                Id = string.Format("{0}_{1}", alias, counter),
                Resname = name,
                Resources = new List<BaseUnit>()
            };
        }

        /// <summary>
        /// Increments the shared counter itself, so a unit id differs from its parent group's id
        /// even when both use the same key, for example group 'propId_3' and unit 'propId_4'.
        /// </summary>
        private TransUnit CreateUnit(String id, String value, String editorAlias, String resourceType = "")
        {
            itemCounter++;

            TransUnit unit = new TransUnit
            {
                Id = string.Format("{0}_{1}", id, itemCounter),
                Source = new ValueGroup(value)
            };

            if (String.IsNullOrWhiteSpace(editorAlias) == false)
            {
                unit.Resname = editorAlias;
            }

            if (String.IsNullOrWhiteSpace(resourceType) == false)
            {
                unit.Datatype = resourceType;
            }
            
            return unit;

        }
    }
}
