/*
 * Converts a translation job to and from an XLIFF 2.0 document through the XliffLib model.
 * Serialize turns each job node that has groups into a Document, each group into a PropertyGroup,
 * and each property into a nested group of Property leaves. It then passes the Bundle to one of
 * two extractors, chosen by splitHtml. Deserialize merges an XLIFF document back into a Bundle and
 * walks it in the same shape, matching documents to nodes, groups to tabs and entries to
 * properties, and copies the translated text into the job's target values. Names built with
 * AppendToId on the way out are read back with ExtractId, so the two halves must keep the same
 * naming.
 */
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.XliffLib;
using Welvemex.XliffLib.Model;
using Localization.Xliff.OM.Core;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Umbraco.Core.Logging;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Serializers
{
    public class Xliff20Serializer : IJobSerializer<XliffDocument>
    {
        /// <summary>
        /// When true, Serialize also writes the existing target values next to the source text; the
        /// parameterless constructor leaves it false.
        /// </summary>
        private bool includeTarget;

        public Xliff20Serializer()
        {

        }

        public Xliff20Serializer(bool includeTarget)
        {
            this.includeTarget = includeTarget;

        }

        public string Name
        {
            get
            {
                return "xliff 2.0. Serializer";
            }
        }

        public string Format
        {
            get
            {
                return "xliff.2.0";
            }
        }

        #region deserialize
        public TranslationAttempt<TranslationJob> Deserialize(XliffDocument source, TranslationJob job, bool valuesInSource = false, bool matchLanguages = true)
        {
            // DeserializeContainer reads SourceValue from each merged Property, so the merger has
            // to put the text to import there; valuesInSource is passed straight to it.
            var xliffMerger = new DefaultMerger(valuesInSource);
            var bundle = xliffMerger.Merge(source);

            foreach (Document doc in bundle.Documents)
            {
                // A document is matched to a job node by comparing the id taken from its
                // SourceIdentifier with the node Id as a string; documents with no matching node
                // are ignored.
                string fileId = doc.SourceIdentifier.ExtractId();

                var node = job.Nodes.FirstOrDefault(x => x.Id.ToString() == fileId);
                if (node == null) {
                    continue; 
                }

                foreach (var item in doc.Containers)
                {
                    if (item is PropertyGroup)
                    {
                        var fileTab = item as PropertyGroup;
                        
                        // Tabs are matched by name ignoring case, whereas properties below are
                        // matched by exact id string.
                        var tab = node.Groups.FirstOrDefault(x => string.Equals(x.Name, fileTab.Name.ExtractId(), StringComparison.InvariantCultureIgnoreCase));
                        if (tab != null)
                        {
                            foreach (var fileProperty in fileTab.Containers)
                            {
                                // Only PropertyGroup children are read at this level, because
                                // Serialize wraps every property in a PropertyGroup named from its
                                // id and alias.
                                if (fileProperty is PropertyGroup)
                                {
                                    var property = tab.Properties.FirstOrDefault(x => x.Id.ToString() == fileProperty.Name.ExtractId());
                                    if (property == null) continue;
                                    
                                    foreach (PropertyContainer propertyContainer in (fileProperty as PropertyGroup).Containers)
                                    {
                                        // If the target already has inner values, each XLIFF
                                        // container goes to the inner value with the same key, and
                                        // keys missing from the target are skipped. Otherwise the
                                        // container is applied to the target value itself.
                                        if (property.Target.HasChildValues())
                                        {
                                            string key = propertyContainer.Name.ExtractId();
                                            
                                            if(property.Target.InnerValues.ContainsKey(key))
                                            {

                                                var inValue = property.Target.InnerValues[key];
                                                inValue = DeserializeContainer(propertyContainer, inValue);
                                            }
                                        }  
                                        else
                                        {
                                            property.Target = DeserializeContainer(propertyContainer, property.Target);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return TranslationAttempt<TranslationJob>.Succeed(job);
        }

        /// <summary>
        /// A Property leaf copies its SourceValue into value and marks it Translated. A
        /// PropertyGroup recurses into the inner values whose keys match its children's extracted
        /// names and skips the rest. Any other container type leaves value as it was.
        /// </summary>
        private TranslationValue DeserializeContainer(PropertyContainer container, TranslationValue value)
        {
            if (container is Property)
            {
                var property = container as Property;
                value.Value = property.SourceValue;
                value.Translated = true;
                return value;
            }
            else if (container is PropertyGroup)
            {
                foreach (var containerGroup in (container as PropertyGroup).Containers)
                {
                    string key = containerGroup.Name.ExtractId();
                    if (value.HasChildValues() && value.InnerValues.ContainsKey(key))
                    {
                        var property = value.InnerValues[key];
                        property = DeserializeContainer(containerGroup, property);
                    }
                } 
            }
            return value;
        }
        #endregion


        #region group export

        /// <summary>
        /// Flattens a group into HTML: each direct Property's source text becomes a p element,
        /// followed by the HTML of its sub-groups in order. For example, properties "A" and "B"
        /// with a sub-group holding "C" give
        /// &lt;p&gt;A&lt;/p&gt;&lt;p&gt;B&lt;/p&gt;&lt;p&gt;C&lt;/p&gt;.
        /// </summary>
        private string GetHtmlFromPropertyGroup(PropertyGroup group)
        {
            var content = group.Containers
                .Where(x => x is Property)
                .Select(x => x as Welvemex.XliffLib.Model.Property);

            StringBuilder sb = new StringBuilder();
            foreach (var item in content)
            {
                sb.AppendFormat("<p>{0}</p>", item.SourceValue);
            }

            var subGroups = group.Containers.Where(x => x is PropertyGroup).Select(x => x as PropertyGroup);
            foreach (var subGroup in subGroups)
            {
                sb.Append(GetHtmlFromPropertyGroup(subGroup));
            }

            return sb.ToString();
        }
        #endregion

        #region serialize

        public TranslationAttempt<XliffDocument> Serialize(TranslationJob job, string sourceLang, string targetLang, bool splitHtml)
        {
            Bundle bundle = new Bundle();

            foreach (var item in job.Nodes)
            {
                // If every node is skipped, the bundle stays empty and the method fails instead of
                // extracting.
                if (item.Groups.Count == 0) continue;  // skip nodes with no groups

                // AppendToId joins the node id with its name, so Deserialize can recover the id
                // with ExtractId.
                var doc = new Document
                {
                    SourceIdentifier = item.Id.AppendToId(item.MasterNodeName)
                };

                foreach (var group in item.Groups)
                {
                    var propertyGroup = new PropertyGroup(group.Name);

                    foreach (var property in group.Properties)
                    {
                        var translationProperty = SerializeProperty(property);
                        if (translationProperty != null)
                            propertyGroup.Containers.Add(translationProperty);
                    }
                    doc.Containers.Add(propertyGroup);
                }
                bundle.Documents.Add(doc);
            }

            if (bundle.Documents.Any())
            {
                // splitHtml selects DefaultExtractor, otherwise SimpleExtractor is used; both get
                // the same bundle and languages, and the extractor classes decide how the output
                // differs.
                if (splitHtml)
                {
                    return TranslationAttempt<XliffDocument>.Succeed(new DefaultExtractor().Extract(bundle, sourceLang, targetLang));
                }
                else
                {
                    return TranslationAttempt<XliffDocument>.Succeed(new SimpleExtractor().Extract(bundle, sourceLang, targetLang));
                }
            }

            return TranslationAttempt<XliffDocument>.Fail(new TranslationError("No Nodes in job"));
        }

        /// <summary>
        /// Returns null when the property has no source, and the caller then adds nothing for it. A
        /// source with inner values yields one entry per inner key: a nested group for values that
        /// have children and a Property leaf for the rest. A source without inner values yields a
        /// single leaf named from the property id and the source editor alias.
        /// </summary>
        private PropertyGroup SerializeProperty(TranslationProperty property)
        {
            PropertyGroup container = new PropertyGroup(property.Id.AppendToId(property.Alias));
            
            if (property.Source == null) return null;

            if (property.Source.HasChildValues())
            {
                foreach (var item in property.Source.InnerValues)
                {
                    // Target inner values are looked up by the same key as the source, and only
                    // when includeTarget is set. A null Target gives null, and the leaf is then
                    // written without target text.
                    var propertyValue = includeTarget ? property.Target?.GetInnerValue(item.Key) : null;

                    if (item.Value.HasChildValues())
                    {
                        var group = SerializeTranslationGroup(item.Value, propertyValue, item.Key);
                        if (group != null)
                        {
                            container.Containers.Add(group);
                        }
                    }
                    else
                    {
                        var translationValue = SerializeTranslationValue(item.Value, propertyValue, item.Key);
                        if (translationValue != null)
                        {
                            container.Containers.Add(translationValue);
                        }
                    }
                }
            }
            else
            {
                // editorrs like gridlist2 copy the value to the inner value!!
                var translationValue = SerializeTranslationValue(property.Source, 
                    includeTarget ? property.Target : null, 
                    property.Id.AppendToId(property.Source.EditorAlias));
                if (translationValue != null)
                {
                    container.Containers.Add(translationValue);
                }
            }
            return container;
        }

        /// <summary>
        /// Recurses through nested inner values, pairing each with the target inner value that has
        /// the same key, and skips null source entries. A value without children throws, so callers
        /// check HasChildValues first, as SerializeProperty and the loop below both do.
        /// </summary>
        private PropertyGroup SerializeTranslationGroup(TranslationValue sourceValue, TranslationValue targetValue, string key)
        {
            PropertyGroup container = new PropertyGroup(key);
            if (sourceValue == null) return null;

            if (sourceValue.HasChildValues())
            {
                foreach (var dataValue in sourceValue.InnerValues)
                {
                    if (dataValue.Value != null) // ignore nulls.
                    {
                        var dataTargetValue = (targetValue != null ? targetValue.GetInnerValue(dataValue.Key) : null);

                        if (dataValue.Value.HasChildValues() == false)
                        {
                            var translationValue = SerializeTranslationValue(dataValue.Value, dataTargetValue, dataValue.Key);

                            if (translationValue != null)
                            {
                                container.Containers.Add(translationValue);
                            }
                        }
                        else
                        {
                            var translationGroup = SerializeTranslationGroup(dataValue.Value, dataTargetValue, dataValue.Key);
                            if (translationGroup != null)
                            {
                                container.Containers.Add(translationGroup);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Can't serialize a group with no children");
            }

            return container;
        }

        /// <summary>
        /// A null source yields null, so callers add nothing for that entry.
        /// </summary>
        private PropertyContainer SerializeTranslationValue(TranslationValue sourceValue, TranslationValue targetValue, string keyValue)
        {
            if (sourceValue == null) return null;
            return GetPropertyValue(sourceValue, targetValue, keyValue, true);
        }

        private Property GetPropertyValue(TranslationValue sourceValue, TranslationValue targetValue,
            string keyValue, bool attributes = true)
        {

            // Builds the leaf from the key, the source text and the target text, passing null as
            // the target when there is no target value.
            return new Welvemex.XliffLib.Model.Property(keyValue,
                    sourceValue.Value,
                    targetValue?.Value);
        }

        #endregion
    }
}
