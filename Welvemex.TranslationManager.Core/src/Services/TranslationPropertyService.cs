using System;
using System.Collections.Generic;
using System.Linq;

using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// takes care of the translation properties and translation values in a dictionary. 
    /// </summary>
    public class TranslationPropertyService
    {
        private readonly IContentTypeService contentTypeService;
        private readonly TranslationValueService valueService;
        private readonly ILogger logger;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="contentTypeService"></param>
        /// <param name="valueService"></param>
        /// <param name="logger"></param>
        public TranslationPropertyService(IContentTypeService contentTypeService, TranslationValueService valueService, ILogger logger)
        {
            this.contentTypeService = contentTypeService;
            this.valueService = valueService;
            this.logger = logger;
        }

        /// <summary>
        /// returns the node name as a translation property
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public TranslationProperty GetNodeNameProperty(IContent master, IContent target, CultureInfoView masterCulture, CultureInfoView targetCulture)
        {
            TranslationProperty property = new TranslationProperty()
            {
                Alias = "nodeName",
                Group = "nodeProps",
                NodeKey = master.Key,
                SortOrder = 0,
                Source = new TranslationValue("Node Name", "Umbraco.Textbox", "__Nodename", 0) { HtmlControl = false },
            };

            if (target != null)
            {
                property.Target = new TranslationValue("Node Name", "Umbraco.Textbox", "__Nodename", 0) { HtmlControl = false };
            }

            // HACK: issue confirmed by UMBRACO to fix the issue...
            // https://github.com/umbraco/Umbraco-CMS/issues/1784
            // https://github.com/umbraco/Umbraco-CMS/issues/7254
            if (target != null && master.Id == target.Id)
            {
                // When master and target are the same page, both sides share one node and can only
                // differ by culture name. A doc type that doesn't vary by culture has nothing to
                // tell them apart, so it is rejected.
                if (!master.ContentType.VariesByCulture())
                {
                    throw new InvalidOperationException("Error with " + target.Name + " [" + target.ContentType.Name + "] can't update values on a loopback set, when docType doesn't vary by culture");
                }

                property.Source.Value = master.GetCultureName(masterCulture.Name);
                property.Target.Value = target.GetCultureName(targetCulture.Name);
            }
            else
            {
                property.Source.Value = master.Name;
                if (target != null)
                {
                    property.Target.Value = target.Name;
                }
            }

            return property;
        }

        /// <summary>
        /// gets the translation properties
        /// </summary>
        /// <param name="master"></param>
        /// <param name="target"></param>
        /// <param name="propertyAlias"></param>
        /// <returns></returns>
        public TranslationProperty GetFromContent(IContent master, IContent target, CultureInfoView masterCulture, CultureInfoView targetCulture, string propertyAlias)
        {
            // sameAsMaster also holds when target is null and master.Id is 0, since both sides
            // compare as null-or-0 here.
            bool sameAsMaster = master.Id == target?.Id;

            var masterProperty = master.Properties[propertyAlias];
            // A missing alias, or a value the value service can't build, gives null. Callers must
            // skip null properties.
            if (masterProperty == null) return null;

            var source = valueService.GetPropertyValue(master, propertyAlias, masterCulture, sameAsMaster);
            if (source == null) return null;

            TranslationValue targetValue = null;
            if (target != null)
            {
                var targetValueTemp = valueService.GetPropertyValue(target, propertyAlias, targetCulture, sameAsMaster);
                // An existing target value is kept only if it uses the same editor as the source.
                // A changed editor makes a fresh clone of the source instead.
                if (targetValueTemp != null && targetValueTemp.EditorAlias.InvariantEquals(source.EditorAlias))
                {
                    targetValue = targetValueTemp;
                }


                
                if (targetValue == null)
                {
                    targetValue = Clone(source);
                }

                // make sure all the inner values on the target side match the source)
                MatchTranslationValues(source, targetValue);
            }

            return new TranslationProperty()
            {
                Alias = propertyAlias,
                Source = source,
                Target = targetValue,
                Group = GetPropertyGroup(master, masterProperty),
                SortOrder = masterProperty.PropertyType?.SortOrder ?? 0
            };
        }

        /// <summary>
        /// The property is looked up on the composed content type, so properties from compositions
        /// are found as well. "unknown" is returned if the type, property or group is missing.
        /// </summary>
        private string GetPropertyGroup(IContent content, Property property)
        {
            var contentType = contentTypeService.Get(content.ContentTypeId);
            if (contentType != null)
            {
                var contentProperty = contentType
                    .CompositionPropertyTypes
                    .FirstOrDefault(x => x.Alias.InvariantEquals(property.Alias));

                if (contentProperty != null)
                {
                    var contentPropertyGroup = contentType
                        .CompositionPropertyGroups
                        .FirstOrDefault(
                            x => x
                            .PropertyTypes
                            .Select(p => p.Id)
                            .Contains(contentProperty.Id));

                    if (contentPropertyGroup != null)
                    {
                        return contentPropertyGroup.Name;
                    }
                }
            }
            return "unknown";
        }

        /// <summary>
        /// loaded every property on the page, and then confirms that it's from 
        /// the list of properties that have been set in the configuration
        /// </summary>
        /// <param name="master"></param>
        /// <param name="configuredProperties"></param>
        /// <returns></returns>
        public IEnumerable<string> GetValidProperties(IContent master, IEnumerable<string> configuredProperties)
        {
            // With no configuration, every property on the page is valid.
            var page = master.Properties.Select(x => x.Alias).ToList();

            if (!configuredProperties.Any())
                return page;

            List<string> final = new List<string>();
            // these were set at start up - so we are getting. 
            // a) if there is a property with a - in front of it, remove the property
            // b) if there is a property that match - add it. 

            foreach (var setting in configuredProperties)
            {
                // "*" replaces the list with all page properties, so entries before it are lost.
                // Later "-alias" entries can then take items out. For example, ["*", "-body"] on
                // [title, body] gives [title].
                if (setting == "*")
                {
                    // final becomes a copy of page, so later removes leave page whole.
                    final = page.ToList();
                }
                // property is on the document, and isn't already in our list
                else if (page.InvariantContains(setting) && !final.InvariantContains(setting))
                {
                    // An alias the page doesn't have is dropped without notice. A "-" entry is
                    // only treated as a removal when no property is named with the dash.
                    final.Add(setting);
                }
                else if (setting.StartsWith("-"))
                {
                    var removeSetting = setting.Substring(1);

                    // Matching here ignores case, as it does when adding.
                    if (final.InvariantContains(removeSetting))
                        final.RemoveAll(x => x.InvariantEquals(removeSetting));
                }
            }

            return final;
        }

        /// <summary>
        /// sets the property values on the target
        /// </summary>
        /// <param name="master"></param>
        /// <param name="target"></param>
        /// <param name="property"></param>
        public Umbraco.Core.Attempt<string> SetPropertyValue(IContent master, IContent target, TranslationProperty property, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            // On a loopback set (master is target) the source value is read from the source
            // culture. Otherwise the invariant value is read.
            bool sameAsMaster = master.Id == target.Id;
            var sourceValue = master.GetValue<string>(property.Alias, (sameAsMaster) ? sourceCulture.Name : null);

            if (target.HasProperty(property.Alias))
            {
                valueService.SetPropertyValue(target, property.Alias, sourceValue, property.Target, sourceCulture, targetCulture, sameAsMaster);
                return Umbraco.Core.Attempt.Succeed<string>("OK");
            }
            else
            {
                // A missing property is logged but still returns Succeed with a message, so
                // callers can't tell it apart from success by the attempt alone.
                logger.Warn<TranslationPropertyService>("Unable to update property {alias} missing from content {name}",
                    property.Alias, target.Name);

                return Umbraco.Core.Attempt.Succeed<string>("Unable to update target");
            }
        }

        /// <summary>
        /// This works recursively. The target is left with exactly the source's inner keys: missing
        /// keys are cloned from the source and extra keys are removed. Keys in both are matched at
        /// the next level down.
        /// </summary>
        private TranslationValue MatchTranslationValues(TranslationValue source, TranslationValue target)
        {
            // With no source inner values, any target inner values are dropped, not kept.
            if (source.InnerValues == null || !source.InnerValues.Any())
            {
                target.InnerValues = new Dictionary<string, TranslationValue>();
                return target;
            }

            if (target.InnerValues == null)
                target.InnerValues = new Dictionary<string, TranslationValue>();

            // make sure that the target (inner) values contain all the derived values from 
            // the source (inner) list - because, over time different languages sets might
            // be added, and we don't want to miss things. 

            foreach(KeyValuePair<string, TranslationValue> val in source.InnerValues)
            {
                var targetInnerValue = TranslationValueExtensions.GetInnerValue(target, val.Key);

                if (targetInnerValue != null)
                {
                    targetInnerValue =  MatchTranslationValues(val.Value, targetInnerValue);
                }
                else
                {
                    target.InnerValues.Add(val.Key, Clone(val.Value));
                }
            }

            // now we should remove any inner values from the target, that don't
            // currently exist in the source. 
            target.InnerValues.RemoveAll(x => TranslationValueExtensions.GetInnerValue(source, x.Key) == null);

            return target;

        }

        /// <summary>
        /// This is a deep copy. Inner values are cloned recursively, so changing the clone never
        /// changes the source tree.
        /// </summary>
        private TranslationValue Clone(TranslationValue value)
        {
            var clone = new TranslationValue()
            {
                DisplayName = value.DisplayName,
                EditorAlias = value.EditorAlias,
                HtmlControl = value.HtmlControl,
                Translated = value.Translated,
                Value = value.Value,
                InnerValues = new Dictionary<string, TranslationValue>()
            };

            if (value.InnerValues != null && value.InnerValues.Any())
            {
                foreach(var val in value.InnerValues)
                {
                    clone.InnerValues.Add(val.Key, Clone(val.Value));
                }
            }

            return clone;
        }

    }
}
