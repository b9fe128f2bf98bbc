/*
 * Extracts translatable text from nested content JSON, which is an array of items each tagged with
 * ncContentTypeAlias, and writes translations back into it. For each item whose content type is
 * found, every property present in the item is passed to ValueMapperFactory under its data type's
 * editor alias. Each property is therefore handled by whichever mapper fits it, including this one
 * for nested items. Items are keyed by GetContentKey as the alias plus a per-alias counter.
 * GetTargetValue rebuilds the keys in the same order, so it matches items only while the stored
 * order and aliases stay the same.
 */
using System.Collections.Generic;
using System.Linq;
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class NestedContentMapper : BaseValueMapper, IValueMapper, IPropertyValueMapper
    {
        public string Name => "Nested Content";

        public override string[] Editors => new string[] { "Our.Umbraco.NestedContent", "Umbraco.NestedContent" };


        public NestedContentMapper(IContentService contentService, IDataTypeService dataTypeService,
            IContentTypeService contentTypeService, ILogger logger) :
            base(contentService, dataTypeService, contentTypeService, logger)
        { }


        public TranslationValue GetSourceValue(string displayName,  string propertyEditorAlias, object value, CultureInfoView culture)
            => GetSourceValue(displayName, propertyEditorAlias, string.Empty, value, culture);

        public TranslationValue GetSourceValue(string displayName, string propertyEditorAlias, string path, object value, CultureInfoView culture)
        {
            if (value == null) return null;

            var rawJson = value.TryConvertTo<string>();
            if (!rawJson.Success) return null;

            var json = rawJson.Result;
            if (json.IsNullOrWhiteSpace())
                return null;

            var items = JsonConvert.DeserializeObject<JArray>(json);
            if (items == null || !items.Any())
                return null;

            var t = new TranslationValue(displayName, propertyEditorAlias, path);

            // A fresh dictionary is created on each call, so the keys restart at 1 every time.
            var contentCounters = new Dictionary<string, int>();

            var i = 0;
            foreach (var item in items)
            {
                // i is 1-based and counts every item, including those whose content type is not
                // found, so it gives the item's position in the array.
                i++;
                var contentTypeAlias = item["ncContentTypeAlias"].ToString();
                var contentType = contentTypeService.Get(item["ncContentTypeAlias"].ToString());

                if (contentType != null)
                {
                    // A key is taken only for items with a known content type. Because the
                    // counters are per alias, skipping an unknown alias leaves the keys of other
                    // aliases unchanged.
                    var key = GetContentKey(contentCounters, contentTypeAlias);

                    var contentTypePath = path.AppendPath(contentTypeAlias);
                    var innerT = new TranslationValue(contentType.Name, contentTypeAlias, contentTypePath, i);

                    var pi = 0;
                    // Properties are walked in SortOrder, including those that come through
                    // compositions. pi counts all of them, so sort orders skip numbers wherever a
                    // property is missing from the item.
                    foreach (var prop in contentType.CompositionPropertyTypes.OrderBy(x => x.SortOrder))
                    {
                        pi++;
                        if (item[prop.Alias] != null)
                        {
                            var dataType = dataTypeService.GetDataType(prop.DataTypeId);

                            if (dataType != null)
                            {
                                var propertyType = dataType.EditorAlias;

                                // Display names include the item position and property name, e.g.
                                // "Slides [2] Title". The path grows by the content type alias and
                                // then the property alias.
                                var propValue = ValueMapperFactory.GetMapperSource($"{displayName} [{i}] {prop.Name}", propertyType,
                                    contentTypePath.AppendPath(prop.Alias), item[prop.Alias].ToString(), culture);

                                    // Properties whose mapper is missing or returns null are left
                                    // out of the item's inner values.
                                    if (propValue != null)
                                    {
                                        propValue.SortOrder = pi;
                                        innerT.InnerValues.Add(prop.Alias, propValue);
                                    }
                            }
                        }
                    }
                    // The item is added even when none of its properties produced a value, so
                    // empty entries can appear.
                    t.InnerValues.Add(key, innerT);
                }
            }

            return t;
        }


        /// <summary>
        /// Returns alias_n, where n counts how many times the alias has been seen in this
        /// dictionary. For the aliases slide, quote, slide the keys are slide_1, quote_1, slide_2.
        /// The method mutates counters, so calling it in the same order as the source pass is what
        /// keeps the keys aligned.
        /// </summary>
        private string GetContentKey(Dictionary<string, int> counters, string alias)
        {
            if (counters.ContainsKey(alias))
            {
                counters[alias]++;
            }
            else
            {
                counters.Add(alias, 1);
            }

            return $"{alias}_{counters[alias]}";
        }

        public object GetTargetValue(string propertyEditorAlias, object sourceValue, TranslationValue value, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            // A null source yields null. A failed conversion or an empty array returns the source
            // unchanged.
            if (sourceValue == null) return null;

            var rawJson = sourceValue.TryConvertTo<string>();
            if (!rawJson.Success) return sourceValue;

            var items = JsonConvert.DeserializeObject<JArray>(rawJson.Result);
            if (items == null || !items.Any())
                return sourceValue;

            var i = 0;
            var counter = new Dictionary<string, int>();

            foreach (var item in items)
            {
                i++;
                var contentTypeAlias = item["ncContentTypeAlias"].ToString();
                // Here a key is taken for every item before the translation lookup, reproducing
                // the source keys item by item.
                var key = GetContentKey(counter, contentTypeAlias);

                var itemValue = value.GetInnerValue(key);
                if (itemValue != null)
                {
                    var nct = contentTypeService.Get(contentTypeAlias);
                    var pi = 0;
                    if (nct != null)
                    {
                        foreach (var prop in nct.CompositionPropertyTypes.OrderBy(x => x.SortOrder))
                        {
                            pi++;
                            if (item[prop.Alias] != null)
                            {
                                // Inner values are looked up by property alias first, then by the
                                // 1-based property position as a string.
                                var tValue = itemValue.GetInnerValue(prop.Alias);
                                if (tValue == null)
                                {
                                    tValue = itemValue.GetInnerValue(pi.ToString());
                                }

                                if (tValue != null)
                                {
                                    var dataType = dataTypeService.GetDataType(prop.DataTypeId);
                                    if (dataType != null)
                                    {
                                        // The property's own mapper builds the translated raw
                                        // value from the untranslated item value and the inner
                                        // TranslationValue. A null result leaves the property as
                                        // it was.
                                        var propValue = (string)ValueMapperFactory.GetMapperTarget(
                                            dataType.EditorAlias,
                                            item[prop.Alias].ToString(),
                                            tValue,
                                                sourceCulture,
                                                targetCulture);

                                        if (propValue != null)
                                            item[prop.Alias] = propValue.GetSafeEscapedJson();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Items without translations pass through unchanged, and the whole array is
            // re-serialized with indentation.
            return JsonConvert.SerializeObject(items, Formatting.Indented);
        }
    }
}
