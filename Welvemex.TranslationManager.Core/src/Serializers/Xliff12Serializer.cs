/*
 * Converts a TranslationJob to and from an Xliff12 model. Serialize walks the job's nodes, their
 * tabs and their properties, and builds one XliffFile whose body nests groups as node, then tab,
 * then property, then value groups, with trans units at the leaves. Every generated id except the
 * property group's gets a '_N' suffix from the shared IdCount counter. Deserialize walks the same
 * nesting in an incoming Xliff12, strips those suffixes with GetItemId to match each level back to
 * the job, writes target text into the job's Target values and flags them as translated. Files
 * whose original id, languages or body do not match the job are skipped.
 */
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Xliff.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core.Serializers
{
    public class Xliff12Serializer : IJobSerializer<Welvemex.TranslationManager.Core.Xliff.Models.Xliff12>
    {
        /// <summary>
        /// Running counter appended to generated ids. It is incremented before each node, tab,
        /// value group and trans unit is created and is never reset here, so a second Serialize on
        /// the same instance continues numbering where the first stopped. Only uniqueness matters,
        /// because GetItemId discards the suffix on import.
        /// </summary>
        public int IdCount = 0;

        private readonly ILogger logger;

        public string Name
        {
            get { return "Xliff 1.2 Serlializer"; }
        }

        public string Format
        {
            get { return "xliff.1.2"; }
        }

        public Xliff12Serializer(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Applies translations from source onto job in place and returns that same job.
        /// useSourceIfTargetMissing lets a trans unit with no target fall back to its source text.
        /// Turning matchLanguages off skips the culture checks in IsValidFileForJob but keeps the
        /// job id and body checks.
        /// </summary>
        public TranslationAttempt<TranslationJob> Deserialize(Welvemex.TranslationManager.Core.Xliff.Models.Xliff12 source, TranslationJob job, bool useSourceIfTargetMissing = false, bool matchLanguages = true)
        {
            // A null source fails at once, before the job is touched.
            if (source == null)
            {
                logger.Warn<Xliff12Serializer>("Source is null - so we can't check this?");
                return TranslationAttempt<TranslationJob>.Fail(new TranslationError("Source is null"));
            }

            // Counts matched properties, not individual values; a property is counted even when
            // none of its units or groups match an inner value.
            int valuesProcessed = 0;
            try
            {
                // Every matching file in the document is applied in turn, so a later file that
                // targets the same values overwrites what an earlier one wrote.
                foreach (var file in source.Files)
                {
                    if (!IsValidFileForJob(file, job, matchLanguages))
                    {
                        logger.Warn<Xliff12Serializer>("Source file doesn't seem to be for this job");
                        continue;
                    }

                    logger.Debug<Xliff12Serializer>("File: {0}", () => file.Original);

                    foreach (var fileNode in file.Body.Groups)
                    {
                        // A node group id looks like '1050_1' (node id, then counter); GetItemId
                        // gives '1050', which is compared with the string form of each job node
                        // id.
                        string nodeId = GetItemId(fileNode.Id);
                        if (String.IsNullOrWhiteSpace(nodeId))
                        {
                            logger.Warn<Xliff12Serializer>("Node Id cannt be extracted from {0}", () => fileNode.Id);
                            continue;
                        }

                        logger.Debug<Xliff12Serializer>("FileNode: {0}", () => nodeId);

                        // If the job holds duplicate node ids, only the first one receives the
                        // values.
                        var node = job.Nodes.FirstOrDefault(x => x.Id.ToString() == nodeId);
                        if (node == null)
                        {
                            logger.Warn<Xliff12Serializer>("Node with Id {0} cannot be found in job", () => nodeId);
                            continue;
                        }

                        foreach (var fileTab in fileNode.Groups)
                        {
                            // A tab id carries the tab name plus a counter, so 'Content_2' becomes
                            // 'Content'; the name match below ignores case, so 'content' would
                            // match as well.
                            string fileTabId = GetItemId(fileTab.Id);

                            var tab = node.Groups.FirstOrDefault(x => string.Equals(x.Name, fileTabId, StringComparison.InvariantCultureIgnoreCase));
                            if (tab == null)
                            {
                                logger.Warn<Xliff12Serializer>("Cannot find property group : {0} in node", () => fileTabId);
                                continue;
                            }

                            logger.Debug<Xliff12Serializer>("Tab: {0}", () => fileTabId);

                            foreach(var fileProperty in fileTab.Groups)
                            {
                                // propertyId is only used in the log message. The lookup below
                                // compares the raw group id, which works because SerializeProperty
                                // writes property group ids without a counter suffix.
                                string propertyId = GetItemId(fileProperty.Id);

                                var property = tab.Properties.FirstOrDefault(x => x.Id.ToString() == fileProperty.Id);
                                if (property == null)
                                {
                                    logger.Warn<Xliff12Serializer>("Cannot find property {0} in group", () => propertyId);
                                    continue;
                                }
                           
                                logger.Debug<Xliff12Serializer>("Property: {0}", () => property.Alias);
                                valuesProcessed++;
                                //
                                // looks like database properties have values from <source><tag>...</source>
                                // where are properties have <group> containers
                                //
                                if (fileProperty.TransUnits != null)
                                {
                                    // For a plain property each unit overwrites Target.Value, so
                                    // with several units the last one wins; SerializeProperty
                                    // emits at most one unit for such a property, and its id is
                                    // never looked up here.
                                    foreach (var fileValue in fileProperty.TransUnits)
                                    {
                                        // this is singe row db properties, they have trans units.
                                        if (!property.Target.HasChildValues())
                                        {
                                            logger.Debug<Xliff12Serializer>("C: Geting Value for {0}", () => property.Target.DisplayName);
                                        
                                            property.Target.Value = this.DeserializeTransUnit(fileValue, useSourceIfTargetMissing);

                                        }
                                        else
                                        {

                                            //
                                            // all other properties have groups
                                            //
                                            string refId = GetItemId(fileValue.Id);

                                            // GetInnerValue resolves the stripped key; a null
                                            // result leaves that unit unapplied without stopping
                                            // the loop.
                                            var transProperty = property.Target.GetInnerValue(refId);
                                            if (transProperty != null)
                                            {
                                                logger.Debug<Xliff12Serializer>("D: Geting Value for {0}", () => property.Target.DisplayName);
                                            
                                                transProperty.Value = this.DeserializeTransUnit(fileValue, useSourceIfTargetMissing);
                                                transProperty.Translated = true;
                                            }
                                        
                                        }
                                    }
                                    // store the copy so we can see we have done things.
                                    property.Target.Translated = true;
                                }

                                // A serialized property group always has non-null lists, so for a
                                // child-valued property both this branch and the trans unit branch
                                // above can run. Either one marks the whole Target as translated,
                                // even when nothing matched.
                                if (fileProperty.Groups != null && property.Target.HasChildValues())
                                {
                                    // these should be NestedContent, grids, etc - lets cover those
                                    foreach (var fileValue in fileProperty.Groups)
                                    {
                                        var refId = GetItemId(fileValue.Id);
                                        // Keys missing from InnerValues, or mapped to null, are
                                        // skipped silently.
                                        if (property.Target.InnerValues.ContainsKey(refId))
                                        {
                                            var translationValue = property.Target.InnerValues[refId];
                                            if (translationValue != null)
                                            {
                                                // DeserializeGroup fills the value in place and
                                                // returns the same object, so the reassignment does
                                                // not change what InnerValues holds.
                                                translationValue = DeserializeGroup(fileValue, translationValue, useSourceIfTargetMissing);
                                                translationValue.Translated = true;
                                            }
                                        }
                                    }

                                    // we want to really make sure the nested content get a value.
                                    property.Target.Translated = true;
                                
                                }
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

            // With no matched property, the attempt is built directly rather than through Succeed
            // or Fail; it carries the job as Result together with an Error saying nothing in the
            // file applied.
            if (valuesProcessed > 0)
            {
                return TranslationAttempt<TranslationJob>.Succeed(job);
            }

            return new TranslationAttempt<TranslationJob> { Result = job, Error = new TranslationError("No items where found in file that applied to this job or set of nodes") };
        }

        /// <summary>
        /// Recursively applies one value group onto a TranslationValue and returns that same value.
        /// Each trans unit fills the inner value named by its stripped id, or the group's own Value
        /// when no inner key matches. Each nested group recurses into the matching inner value.
        /// </summary>
        private TranslationValue DeserializeGroup(Group group, TranslationValue value, bool useSourceIfTargetMissing)
        {
            logger.Debug<Xliff12Serializer>("DeserializeGroup: {0} {1}", () => group.Id, () =>  value.DisplayName);
            
            // this should only be called on a value that has inner values.
            if (group.TransUnits != null)
            {
                foreach (var tv in group.TransUnits)
                {
                    var refId = GetItemId(tv.Id);

                    if (value.InnerValues.ContainsKey(refId))
                    {
                        var transValue = value.InnerValues[refId];
                        if (transValue != null)
                        {
                            logger.Debug<Xliff12Serializer>("A: Geting Value for {0}", () => transValue.DisplayName);
                            transValue.Value = this.DeserializeTransUnit(tv, useSourceIfTargetMissing);
                            transValue.Translated = true;
                        }
                    }
                    else
                    {
                        // A unit whose key is not an inner value writes the group's own Value, so
                        // several unmatched units overwrite each other and the last one is kept.
                        logger.Debug<Xliff12Serializer>("B: Geting Value for {0}", () => value.DisplayName);
                        //
                        // in nested groups with a parent and child trans units its possible we'll end up here with a nested value that lives in the trans unit. 
                        //
                        // for example in archetype we could have a group element that contains a trans unit. 
                        value.Value = this.DeserializeTransUnit(tv, useSourceIfTargetMissing);
                    }

                    // The group value is marked translated after every unit, whichever branch ran.
                    value.Translated = true;
                }
            }

            if (group.Groups != null)
            {
                // if we have nested groups - we need to go deeper.....
                foreach (var extraG in group.Groups)
                {
                    // A nested group whose key has no inner value is skipped and does not mark the
                    // parent translated.
                    var refId = GetItemId(extraG.Id);  
 
                    if (value.InnerValues.ContainsKey(refId)) 
                    { 
                        var childValue = value.InnerValues[refId]; 
                        if (childValue != null) 
                        { 
                            childValue = this.DeserializeGroup(extraG, childValue, useSourceIfTargetMissing); 
                            childValue.Translated = true; 
                        }
                        // The parent is marked translated whenever the key exists, even if it maps
                        // to null.
                        value.Translated = true;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Chooses the text for one unit. It uses the target's value when a target element exists;
        /// otherwise it uses the source value, but only if the caller allowed that fallback and a
        /// source is present.
        /// </summary>
        private string DeserializeTransUnit(TransUnit unit, bool useSourceIfTargetMissing)
        {
            logger.Debug<Xliff12Serializer>("DeserializeTransUnit: {0}", () => unit.Id); 
               
            if (unit.Target == null)
            {
                if (useSourceIfTargetMissing && unit.Source != null)
                {
                    logger.Debug<Xliff12Serializer>("Returning Source: {0}", () => unit.Source.Value); 
                    return unit.Source.Value;
                }
                
                // With no target and no source fallback this throws, and Deserialize returns a
                // failed attempt; values read before this unit are already written into the job.
                throw new ArgumentNullException("No Target Value");
            }

            logger.Debug<Xliff12Serializer>("Returning: {0}", () => unit.Target.Value); 
   
            return unit.Target.Value;
        }

        /// <summary>
        /// Strips the counter suffix added during serialization by cutting at the last underscore,
        /// so 'a_b_7' becomes 'a_b' and keys that contain underscores survive. An id with no
        /// underscore, such as a property group id, comes back unchanged.
        /// </summary>
        private string GetItemId(string value)
        {
            if (value.IndexOf('_') != -1)
            {
                return value.Substring(0, value.LastIndexOf('_'));
            }
            return value;
        }

        /// <summary>
        /// Decides whether a file belongs to the job. With matchLanguages on, the file's source and
        /// target language strings must equal the Name of each job culture exactly, using ordinal,
        /// case-sensitive comparison. The Original attribute must always equal the job id, and the
        /// body must be present because Deserialize walks it next.
        /// </summary>
        private bool IsValidFileForJob(XliffFile file, TranslationJob job, bool matchLanguages)
        {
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

            string fileJobId = file.Original;
            if (fileJobId == null || fileJobId != job.Id.ToString())
            {
                logger.Warn<Xliff12Serializer>("The file id of {0} does not match the job id {1}", () => fileJobId, () => job.Id);
                return false;
            }

            if (file.Body == null)
            {
                logger.Warn<Xliff12Serializer>("The File has no body element for us to process");
                return false;
            }

          

            return true;
        }

        /// <summary>
        /// Builds a one-file Xliff12 for the whole job. sourceLang and targetLang are passed
        /// through as given, and the job id goes into Original, which IsValidFileForJob compares on
        /// import. Datatype is fixed to html and Date is local time at serialization.
        /// </summary>
        public TranslationAttempt<Welvemex.TranslationManager.Core.Xliff.Models.Xliff12> Serialize(TranslationJob job, string sourceLang, string targetLang, bool splitHtml)
        {
            var data = new Xliff12()
            {
                Files = new List<XliffFile>()
            };

            var file = new XliffFile()
            {
                SourceLanguage = sourceLang,
                TargetLanguage = targetLang,
                Original = job.Id.ToString(),
                Date = DateTime.Now,
                Datatype = "html",
                Body = new Body()
            };

            // create Body
            file.Body.Groups = new List<Group>();
            Group nodeGroup;

            foreach (var node in job.Nodes)
            {
                // Worked example with IdCount at 0: node 1050 gets group '1050_1', and its first
                // tab 'Content' gets 'Content_2'. A plain property 7 becomes group '7' holding a
                // unit whose id is '7_', then its editor alias, then '_3'.
                IdCount++;
                // create a group in the body for the node
                nodeGroup = new Group()
                {
                    Id = String.Format("{0}_{1}", node.Id, IdCount),
                    Resname = node.MasterNodeName,
                    Groups = new List<Group>()
                };

                foreach (var tab in node.Groups)
                {
                    IdCount++;
                    // create a tabGroup
                    var tabGroup = new Group()
                    {
                        Id = String.Format("{0}_{1}", tab.Name, IdCount),
                        Groups = new List<Group>(),
                        Resname = tab.Name
                    };


                    foreach (var property in tab.Properties)
                    {
    
                        // Each property group is added even when it holds no units or groups, so
                        // empty property groups can appear in the output.
                        Group propertyGroup = SerializeProperty(property);
                        tabGroup.Groups.Add(propertyGroup);

                    }

                    // add the tab
                    nodeGroup.Groups.Add(tabGroup);
                }

                // add the node
                file.Body.Groups.Add(nodeGroup);
            }

            data.Files.Add(file);

            return TranslationAttempt<Welvemex.TranslationManager.Core.Xliff.Models.Xliff12>.Succeed(data);
        }

        /// <summary>
        /// Builds the group for one property, using the bare property id with no counter. If the
        /// property's Source has inner values, each inner entry becomes a child group or a trans
        /// unit, keyed by the inner key. Otherwise the single Source value becomes one unit.
        /// </summary>
        private Group SerializeProperty(TranslationProperty property)
        {
            // add a group for the property
            var propertyGroup = new Group()
            {
                Id = String.Format("{0}", property.Id),
                Resname = property.Alias,
                Groups = new List<Group>(),
                TransUnits = new List<TransUnit>()
            };

            if (property.Source.HasChildValues())
            {
                foreach (KeyValuePair<string, TranslationValue> item in property.Source.InnerValues)
                {
                    if (item.Value.HasChildValues())
                    {
                        var extraGroup = SerializeTranslationGroup(item.Value, item.Key);
                        if (extraGroup != null)
                        {
                            propertyGroup.Groups.Add(extraGroup);
                        }
                    }
                    else
                    {
                        var extraTrans = SerializeTranslationUnit(item.Value, item.Key);
                        if (extraTrans != null)
                        {
                            propertyGroup.TransUnits.Add(extraTrans);
                        }
                    }
                }
            }
            else
            {
                // The unit id combines the property id and the editor alias; on import a target
                // without inner values takes each unit's text directly and never looks this id up.
                var trans = SerializeTranslationUnit(property.Source, String.Format("{0}_{1}", property.Id, property.Source.EditorAlias));
                if (trans != null)
                {
                    propertyGroup.TransUnits.Add(trans);
                }
            }

            return propertyGroup;
        }

        /// <summary>
        /// Recursively turns a value with inner values into a group whose id is the inner key plus
        /// a counter. Entries that have their own inner values become child groups, the rest become
        /// trans units, and entries with blank text are dropped.
        /// </summary>
        private Group SerializeTranslationGroup(TranslationValue value, string key)
        {
            IdCount++;
            var extra = new Group()
            {
                Id = String.Format("{0}_{1}", key, IdCount),
                Resname = value.EditorAlias,
                TransUnits = new List<TransUnit>(),
                Groups = new List<Group>()
            };

            if (value.HasChildValues())
            {
                foreach (KeyValuePair<string, TranslationValue> item in value.InnerValues)
                {
                    if (item.Value.HasChildValues())
                    {
                        var subGroup = SerializeTranslationGroup(item.Value, item.Key);
                        if (subGroup != null)
                        {
                            extra.Groups.Add(subGroup);
                        }
                    }
                    else
                    {
                        var transUnit = SerializeTranslationUnit(item.Value, item.Key);
                        if (transUnit != null)
                        {
                            extra.TransUnits.Add(transUnit);
                        }
                    }
                }
            }
            else
            {
                // Both shown callers check HasChildValues before calling, so this throw is reached
                // only by a value passed without that check.
                throw new Exception("Can't serialize a group with no children");
            }

            return extra;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace text, so blank values never reach the file
        /// and the counter is not advanced for them. On import, no text is written back to such
        /// values.
        /// </summary>
        private TransUnit SerializeTranslationUnit(TranslationValue value, string keyValue)
        {

            if (String.IsNullOrWhiteSpace(value.Value))
            {
                return null;
            }

            // HtmlControl values are tagged with extradata 'Html' and all others get an empty
            // string, so every unit from this path has Extradata set.
            return CreateUnit(keyValue, value.Value, value.EditorAlias, value.HtmlControl ? "Html" : String.Empty);

        }

        /// <summary>
        /// Creates a unit whose source holds the text; no target is assigned here. Resname and
        /// Datatype are set only when non-blank, and resourceType keeps its empty default from
        /// SerializeTranslationUnit, so Datatype stays unset there. A non-null additional is cast
        /// to string, which throws InvalidCastException for any other type.
        /// </summary>
        private TransUnit CreateUnit(string id, string value, string editorAlias, object additional, string resourceType = "")
        {
            IdCount++;
            var item = new TransUnit()
            {
                Id = String.Format("{0}_{1}", id, IdCount), 
                Source = new ValueGroup(value)
            };

            if (!String.IsNullOrWhiteSpace(editorAlias))
            {
                item.Resname = editorAlias;
            }
            if (!String.IsNullOrWhiteSpace(resourceType))
            {
                item.Datatype = resourceType;
            }
            if (additional != null)
            {
                item.Extradata = (string)additional;
            }
            return item;
        }

        
    }
}
