/*
 * Turns one Doc Type Grid Editor control value into a translation tree and back. The value is a
 * JSON object that names a content type in dtgeContentTypeAlias and holds its property values
 * under value. GetSourceValue looks the content type up and walks its composition property types.
 * It hands each stored, non-null property to the factory mapper for that property's editor and
 * keeps the result under the property's 1-based position. GetTargetValue repeats the same walk,
 * fetches each child by that position, writes the mapped result into the value object and
 * serialises the whole control object again. Both passes need the content type to list its
 * properties in the same order, because adding or reordering properties between them shifts the
 * keys.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class DocTypeGridEditorMapper : BaseValueMapper, IValueMapper, IPropertyValueMapper
    {
        public string Name => "Doctype Grid Editor Mapper";
        public override string[] Editors => new string[] { "Umbraco.Grid.doctypegrideditor" };

        public DocTypeGridEditorMapper(IContentService contentService, IDataTypeService dataTypeService, IContentTypeService contentTypeService, ILogger logger)
            : base(contentService, dataTypeService, contentTypeService, logger)
        { }

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
            => GetSourceValue(displayName, propertyTypeAlias, string.Empty, value, culture);

        /// <summary>
        /// Returns null when the value is not a JSON object, lacks dtgeContentTypeAlias or value,
        /// or names an unknown content type. Otherwise it returns a parent value whose path ends
        /// with the content type alias, even if no child was added.
        /// </summary>
        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, string path, object value, CultureInfoView culture)
        {
            var att = value.TryConvertTo<JObject>();
            if (att == false) return null;
            var val = att.Result;

            var id = val.Value<string>("id");
            var dtgeContentTypeAlias = val.Value<string>("dtgeContentTypeAlias");
            var dtgeValue = val.Value<JObject>("value");

            if (dtgeContentTypeAlias == null || dtgeValue == null) return null;

            var dtgeContentType = contentTypeService.Get(dtgeContentTypeAlias);
            if (dtgeContentType == null) return null;

            var propertyTypePath = path.AppendPath(dtgeContentTypeAlias);

            var translationValue = new TranslationValue(displayName, propertyTypeAlias, propertyTypePath);

            // The counter advances for every property type, present or not, so keys are positions
            // in the content type rather than in the stored value. With properties title, image
            // and body and a value holding only title and body, the children are keyed "1" and
            // "3".
            var dtgePropertyCounter = 0;
            foreach (var dtgeProperty in dtgeContentType.CompositionPropertyTypes)
            {
                dtgePropertyCounter++;
                if (dtgeValue.ContainsKey(dtgeProperty.Alias))
                {
                    var dtgePropertyValue = dtgeValue[dtgeProperty.Alias];

                    if (dtgePropertyValue != null)
                    {
                        // Child display names read "<content type alias> - <property name>", and
                        // each child's path extends the parent path with the property alias.
                        var propertyValue = ValueMapperFactory.GetMapperSource(
                            dtgeContentTypeAlias + " - " + dtgeProperty.Name,
                            dtgeProperty.PropertyEditorAlias,
                            propertyTypePath.AppendPath(dtgeProperty.Alias),
                            dtgePropertyValue.ToString(),
                            culture);

                        if (propertyValue != null)
                        {
                            propertyValue.SortOrder = dtgePropertyCounter;
                            translationValue.InnerValues.Add(dtgePropertyCounter.ToString(), propertyValue);
                        }
                    }
                }
            }

            return translationValue;
        }

        /// <summary>
        /// Input it cannot read is handed back unchanged rather than as null, so the stored value
        /// survives a control that cannot be mapped.
        /// </summary>
        public object GetTargetValue(string propertyTypeAlias, object sourceValue, TranslationValue value, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            var att = sourceValue.TryConvertTo<JObject>();
            if (att == false) return sourceValue;
            var val = att.Result;

            var id = val.Value<string>("id");
            var dtgeContentTypeAlias = val.Value<string>("dtgeContentTypeAlias");
            var dtgeValue = val.Value<JObject>("value");

            if (dtgeContentTypeAlias == null || dtgeValue == null) return sourceValue;

            var dtgeContentType = contentTypeService.Get(dtgeContentTypeAlias);
            if (dtgeContentType == null) return sourceValue;

            var dtgePropertyCounter = 0;
            foreach (var dtgeProperty in dtgeContentType.CompositionPropertyTypes)
            {
                dtgePropertyCounter++;
                if (dtgeValue.ContainsKey(dtgeProperty.Alias))
                {
                    var dtgePropertyValue = dtgeValue[dtgeProperty.Alias];

                    if (dtgePropertyValue != null)
                    {
                        // Looks up the child that GetSourceValue stored under this same position;
                        // properties without one keep their source value.
                        var translationValue = value.GetInnerValue(dtgePropertyCounter);

                        if (translationValue != null)
                        {

                            var mapped = (string)ValueMapperFactory.GetMapperTarget(
                                dtgeProperty.PropertyEditorAlias,
                                dtgePropertyValue.ToString(),
                                translationValue,
                                sourceCulture, targetCulture);

                            if (mapped != null)
                            {
                                // JSON output is parsed so it nests in the control as an object or
                                // array instead of being written as an escaped string; if parsing
                                // fails, the raw text is stored and the failure logged.
                                if (IsJson(mapped))
                                {
                                    try
                                    {
                                        dtgeValue[dtgeProperty.Alias] = JToken.Parse(mapped);
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error<DocTypeGridEditorMapper>("Error Parsing Json", ex);
                                        dtgeValue[dtgeProperty.Alias] = mapped;
                                        continue;
                                    }
                                }

                                dtgeValue[dtgeProperty.Alias] = (JToken)mapped;
                            }
                        }
                    }
                }
            }

            // Serialises the outer object, which still holds the edited value object, because
            // Value<JObject> returned the nested token itself; id, dtgeContentTypeAlias and any
            // other fields are written back alongside it.
            return JsonConvert.SerializeObject(val, Formatting.Indented);
        }

        /// <summary>
        ///  small method to check if a string is json.. 
        /// </summary>
        private bool IsJson(string val)
        {
            // Only checks the trimmed text's first and last characters, so "{not json}" passes
            // here and is left to JToken.Parse to reject.
            val = val.Trim();
            return (val.StartsWith("{") && val.EndsWith("}"))
                || (val.StartsWith("[") && val.EndsWith("]"));
        }

    }
}
