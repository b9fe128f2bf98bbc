/*
 * Serves as the shared base for mappers of JSON arrays of inner content items, where each item
 * names its content type by icContentTypeGuid or icContentTypeAlias. GetSourceValue and
 * GetTargetValue resolve each item's content type, walk its composition property types in order,
 * and pass each present property value to the mapper for that property's data type editor. Items
 * are matched by their "key" field and properties by their 1-based position in the content type,
 * so both directions rely on that property order being the same when reading and writing.
 * Subclasses such as StackedContentMapper supply the editor aliases.
 */
using System;
using System.Linq;
using Welvemex.TranslationManager.Core.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Core;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public abstract class InnerContentMapper : BaseValueMapper
    {
        /// <summary>
        /// JSON property names on each item that identify its content type; the guid is tried
        /// first.
        /// </summary>
        private const string GuidPropertyKey = "icContentTypeGuid";
        private const string AliasPropertyKey = "icContentTypeAlias";

        public InnerContentMapper()
        {
        }

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
        {
            // Null, non-string, blank or empty-array input yields null, so nothing is produced for
            // the property.
            if (value == null)
                return null;

            var valueResult = value.TryConvertTo<string>();
            if (!valueResult.Success)
                return null;

            var inputString = valueResult.Result;
            if (inputString.IsNullOrWhiteSpace())
                return null;

            var innerJson = JsonConvert.DeserializeObject<JArray>(inputString);
            if (innerJson == null || !innerJson.Any())
                return null;

            // field root..
            var translationValue = new TranslationValue(displayName, propertyTypeAlias);

            // Counts every item, including those whose content type cannot be resolved, and is
            // passed into each item's TranslationValue.
            int contentItteration = 0;
            foreach (var item in innerJson)
            {
                contentItteration++;

                var contentType = this.GetContentType(item);
                // Items whose content type cannot be resolved are skipped and get no entry.
                if (contentType != null)
                {
                    var parentKey = item["key"].ToString();
                    var parentName = item["name"].ToString();

                    // we store the id and the name of the item. 
                    TranslationValue contentValue = new TranslationValue(contentType.Name, contentType.Alias, contentItteration);
                    // Counts every composition property type, present in the item or not, so the
                    // key "3" always means the third property of the content type and
                    // GetTargetValue can recompute it.
                    int itteration = 0;
                    foreach (var prop in contentType.CompositionPropertyTypes)
                    {
                        itteration++;
                        // Properties absent from the item's JSON are skipped but still advance the
                        // counter.
                        var mapperValue = item[prop.Alias];
                        if (mapperValue != null)
                        {
                            var dataType = _dataTypeService.GetDataTypeDefinitionById(prop.DataTypeDefinitionId);
                            if (dataType != null)
                            {
                                string innerAlias = dataType.PropertyEditorAlias;
                                var mapper = ValueMapperFactory.GetMapper(innerAlias);
                                if (mapper != null)
                                {
                                    // Label example: display name Page, item name Hero and
                                    // property name Title give "Page: Hero: Title".
                                    var innerKey = displayName + ": " + parentName + ": " + prop.Name;
                                    // The inner JSON token is handed over in its string form.
                                    var innerValue = mapper.GetSourceValue(innerKey, innerAlias, mapperValue.ToString(), culture);
                                    if (innerValue != null)
                                    {
                                        innerValue.SortOrder = itteration;
                                        contentValue.InnerValues.Add(itteration.ToString(), innerValue);
                                    }
                                }
                            }
                        }
                    }
                    // Each resolved item is stored under its "key" value, even if none of its
                    // properties produced a translation.
                    translationValue.InnerValues.Add(parentKey, contentValue);
                }
            }
            return translationValue;
        }


        public object GetTargetValue(string propertyTypeAlias, object sourceValue, TranslationValue value, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            // A null or non-string source, or an empty array, comes back unchanged.
            if (sourceValue == null)
                return sourceValue;

            // deserealize the json.
            var attempt = sourceValue.TryConvertTo<string>();
            if (!attempt)
                return sourceValue;

            var innerJson = JsonConvert.DeserializeObject<JArray>(attempt.Result);
            if (innerJson == null || !innerJson.Any())
                return sourceValue;

            foreach (var item in innerJson)
            {
                var parentKey = item["key"].ToString();

                // Items are matched by their key, so an item whose key is not among the translated
                // values is left untouched.
                var parentValue = value.GetInnerValue(parentKey);
                if (parentValue != null)
                {
                    var contentType = this.GetContentType(item);
                    if (contentType != null)
                    {
                        int iterationCount = 0;
                        foreach (var prop in contentType.CompositionPropertyTypes)
                        {
                            iterationCount++;
                            var mapperValue = item[prop.Alias];
                            if (mapperValue != null)
                            {
                                // Rebuilds the positional key by the same counting as
                                // GetSourceValue; if the content type's properties were reordered
                                // since the source was read, a translation lands on a different
                                // property or is missed.
                                var translationValue = parentValue.GetInnerValue(iterationCount.ToString());
                                if (translationValue != null)
                                {
                                    var dataType = _dataTypeService.GetDataTypeDefinitionById(prop.DataTypeDefinitionId);
                                    if (dataType != null)
                                    {
                                        var mapper = ValueMapperFactory.GetMapper(dataType.PropertyEditorAlias);
                                        if (mapper != null)
                                        {
                                            var innerAlias = dataType.PropertyEditorAlias;
                                            var innerValue = mapper.GetTargetValue(innerAlias, mapperValue.ToString(), translationValue, sourceCulture, targetCulture);
                                            if (innerValue != null)
                                            {
                                                // The inner mapper's result is treated as a string
                                                // and turned into a JSON token, which replaces the
                                                // item's property in place.
                                                item[prop.Alias] = ((string)innerValue).GetAsJsonToken();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Returns the edited array as an indented JSON string, not a token.
            return JsonConvert.SerializeObject(innerJson, Formatting.Indented);
        }

        /// <summary>
        /// Prefers a non-empty guid and falls back to the alias only when the guid is missing or
        /// empty. A guid that is present but matches no content type returns that lookup's result
        /// without trying the alias.
        /// </summary>
        private IContentType GetContentType(JToken item)
        {
            var guid = GetContentGuid(item);

            if (guid.HasValue)
            {
                if (guid != Guid.Empty)
                {
                    return _contentTypeService.GetContentType(guid.Value);
                }
            }

            var alias = GetContentAlias(item);
            if (!string.IsNullOrWhiteSpace(alias))
            {
                return _contentTypeService.GetContentType(alias);
            }

            return null;
        }


        /// <summary>
        /// Returns null when the item is null or has no icContentTypeGuid property.
        /// </summary>
        private Guid? GetContentGuid(JToken item)
        {
            var icontentType = item != null
                     ? item[GuidPropertyKey]
                     : null;

            return icontentType == null
                ? null
                : icontentType.ToObject<Guid?>();
        }

        /// <summary>
        /// Returns null when the item is null or has no icContentTypeAlias property.
        /// </summary>
        private string GetContentAlias(JToken item)
        {
            var icontentType = item != null
                     ? item[AliasPropertyKey]
                     : null;

            return icontentType == null
                ? null
                : icontentType.ToObject<string>();
        }
    }
}
