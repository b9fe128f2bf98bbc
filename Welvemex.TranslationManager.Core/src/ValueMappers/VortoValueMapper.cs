/*
 * Maps values of a multilingual editor stored as JSON with a 'values' object keyed by culture name
 * and a 'dtdGuid' naming the data type used for each language's value. On export, the source
 * culture's entry is handed to that inner editor's mapper and kept as the single inner value
 * 'vorto'. On import, the translated inner value is mapped back and written under the target
 * culture key, leaving other cultures untouched.
 */
using System;
using System.Collections.Generic;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Exceptions;
using Welvemex.TranslationManager.Core.ValueMappers;

using Umbraco.Core.Logging;
using Umbraco.Core.Services;
using Umbraco.Core;
using HtmlAgilityPack;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class VortoValueMapper : BaseValueMapper, IValueMapper
    {
        public string Name
        {
            get { return "Vorto Value Mapper"; }
        }
        public override string[] Editors
        {
            get
            {
                return new String[] { "Our.Umbraco.Vorto" };
            }
        }

        Dictionary<Guid, string> _configs;

        public VortoValueMapper()
        {
            _dataTypeService = ApplicationContext.Current.Services.DataTypeService;
            _configs = new Dictionary<Guid, string>();
        }
        /// <summary>
        /// Returns null when the value is not a non-blank string or has no 'values' object. If the
        /// inner editor alias can't be resolved or the culture has no entry, it returns a value
        /// with no inner values instead of null.
        /// </summary>
        public TranslationValue GetSourceValue(string displayName, string propertyEditorAlias, object value, CultureInfoView culture)
        {
            var sourceValue = value.TryConvertTo<string>();
            if (!sourceValue.Success)
                return null;
            
            var strValue = sourceValue.Result;
            if (strValue.IsNullOrWhiteSpace())
                return null;

            var inner = JsonConvert.DeserializeObject<JObject>(strValue);

            var vorto = inner.Value<JObject>("values");
            if (vorto == null)
                return null;

            var result = new TranslationValue(displayName, propertyEditorAlias);
            var innerEditorAlias = this.GetEditorAlias(inner.Value<string>("dtdGuid"));
            if (innerEditorAlias != String.Empty)
            {
                var cultureObject = vorto.Value<JToken>(culture.Name);
                if (cultureObject != null)
                {
                    // Get the value mapper from the factory
                    var innerValue = ValueMapperFactory.GetMapperSource(innerEditorAlias, displayName, cultureObject, culture);
                    if (innerValue != null)
                        result.InnerValues.Add("vorto", innerValue);
                }
            }
            return result;
        }

        public object GetTargetValue(string propertyEditorAlias, object sourceValue, TranslationValue value, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            var stringValue = sourceValue.TryConvertTo<string>();
            if (!stringValue.Success)
                return sourceValue;

            JObject inner = JsonConvert.DeserializeObject<JObject>(stringValue.Result);
            var vorto = inner["values"];

            //fix for broken vortos
            var vortoValue = vorto as JValue;
            // A plain string under 'values' is wrapped as the source culture's entry and then
            // translated like any other. For example, {"values":"Hello"} with source en-GB becomes
            // {"values":{"en-GB":"Hello"}}.
            if (vortoValue != null)
            {
                _logger.Warn<VortoValueMapper>("Fixing broken vorto value {0} - only the default language will be preserved", () => vortoValue.ToString());
                inner["values"] = new JObject(new JProperty(sourceCulture.Name, vortoValue.ToString()));
            }

            JObject values = (JObject)inner["values"];
            if (values == null)
                return sourceValue;

            var innerEditorAlias = this.GetEditorAlias(inner.Value<string>("dtdGuid"));
            if (innerEditorAlias != String.Empty)
            {
                var innerValue = value.GetInnerValue("vorto");
                if (innerValue == null)
                    return sourceValue;

                // A missing or blank source entry is passed on as an empty string, so the inner
                // mapper never receives null.
                var sourceValueText = values.Value<string>(sourceCulture.Name);
                if (sourceValueText.IsNullOrWhiteSpace())
                    sourceValueText = "";

                // A null result from the inner mapper keeps the stored value as it was by
                // returning the original input.
                var targetValueText = (string)ValueMapperFactory.GetMapperTarget(innerEditorAlias, sourceValueText, innerValue, sourceCulture, targetCulture);
                if (targetValueText == null)
                    return sourceValue;

                if (values[targetCulture.Name] != null)
                    values[targetCulture.Name] = targetValueText.GetAsJsonToken();
                else
                    values.Add(targetCulture.Name, targetValueText.GetAsJsonToken());
            }

            // Returns the whole JSON as a string, including other cultures and dtdGuid.
            return inner.ToString();
        }

        /// <summary>
        /// Resolves dtdGuid to the inner editor alias. An entry already in _configs is used;
        /// otherwise the data type is fetched by GUID and its 'dataType' prevalue is parsed as JSON
        /// for 'propertyEditorAlias'. A blank or unparseable GUID, or an unknown data type, gives
        /// an empty string, which callers read as having no inner editor.
        /// </summary>
        public string GetEditorAlias(string dtdGuidString)
        {
            if (string.IsNullOrWhiteSpace(dtdGuidString))
                return string.Empty;

            string alias = string.Empty;

            Guid dtdID;
            if (Guid.TryParse(dtdGuidString, out dtdID))
            {
                if (_configs.ContainsKey(dtdID))
                {
                    alias = _configs[dtdID];
                }
                else
                {
                    var entity = _dataTypeService.GetDataTypeDefinitionById(dtdID);
                    if (entity == null)
                        return alias;

                    var config = _dataTypeService.GetPreValuesCollectionByDataTypeId(entity.Id);

                    var values = config.PreValuesAsDictionary["dataType"].Value;
                    var valueJson = JsonConvert.DeserializeObject<JObject>(values);
                    alias = valueJson.Value<string>("propertyEditorAlias");
                }
            }
            return alias;
        }

    }
}
