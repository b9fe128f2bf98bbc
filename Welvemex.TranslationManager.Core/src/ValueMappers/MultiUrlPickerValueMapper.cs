/*
 * Turns the JSON stored by a multi URL picker into one translatable entry per link name, and
 * writes translated names back into that JSON. GetSourceValue builds a parent TranslationValue
 * whose inner values are keyed by link index ("0", "1", ...). GetTargetValue reads those same
 * index keys, so the link order in the stored value must be the same for both calls. Both methods
 * also accept JSON whose quotes arrive HTML-encoded as &quot;.
 */
using System;
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;
using Umbraco.Core.Services;
using Newtonsoft.Json;
using Umbraco.Core.Logging;
using Newtonsoft.Json.Linq;

using Welvemex.TranslationManager.Core.Extensions;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class MultiUrlPickerValueMapper : BaseValueMapper, IValueMapper, IPropertyValueMapper
    {
        public MultiUrlPickerValueMapper(IContentService contentService, IDataTypeService dataTypeService, IContentTypeService contentTypeService, ILogger logger) :
            base(contentService, dataTypeService, contentTypeService, logger)
        {
        }

        /// <summary>
        /// The friendly name of the value mapper
        /// </summary>
        public string Name => "Multi Url Picker";

        /// <summary>
        /// A list of editors (aliases) that this value mapper handles.
        /// </summary>
        public override string[] Editors => new string[] { "RJP.MultiUrlPicker", "Umbraco.MultiUrlPicker" };

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
            => GetSourceValue(displayName, propertyTypeAlias, string.Empty, value, culture);

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, string path, object value, CultureInfoView culture)
            {
            // Null, non-string, blank or non-JSON values yield null, meaning there is nothing to
            // translate.
            if (value == null) return null;

            var json = value.TryConvertTo<string>();
            if (!json.Success) return null;

            var link = json.Result;
            if (link.IsNullOrWhiteSpace())
                return null;

            if (!link.DetectIsJson())
                return null;

            // Encoded JSON such as [{&quot;name&quot;:&quot;Home&quot;}] is decoded to
            // [{"name":"Home"}] before parsing. The JSON check above runs on the raw,
            // still-encoded text.
            if (link.StartsWith("[{&quot;"))
                link = link.Replace("&quot;", "\"");

            var links = JsonConvert.DeserializeObject<JArray>(link);
            if (links == null || links.Count == 0)
                return null;

            var t = new TranslationValue(displayName, propertyTypeAlias, path);
            for (var i = 0; i < links.Count; i++)
            {
                var aLink = links[i];

                // Display names carry the index only when there are several links, e.g. "Links [0]
                // Name" and "Links [1] Name". Only the name field is offered for translation; URLs
                // and other fields are not.
                var tValue = new TranslationValue($"{displayName} {(links.Count > 1 ? "[" + i.ToString() + "]" : "")} Name", propertyTypeAlias, path.AppendPath(i)) { Value = aLink.Value<string>("name") };
                t.InnerValues.Add(i.ToString(), tValue);
            }

            return t;
        }

        public object GetTargetValue(string propertyTypeAlias, object sourceValue, TranslationValue values, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            if (sourceValue == null) return sourceValue;

            var json = sourceValue.TryConvertTo<string>();
            if (!json.Success) return sourceValue;

            var iValue = json.Result;
            if (iValue.IsNullOrWhiteSpace())
                return sourceValue;

            // Remembers whether the input was encoded so the output can be returned in the same
            // form.
            var hasEncodedQuotes = false;
            if (iValue.StartsWith("[{&quot;"))
            {
                iValue = iValue.Replace("&quot;", "\"");
                hasEncodedQuotes = true;
            }

            var links = JsonConvert.DeserializeObject<JArray>(iValue);
            if (links == null || links.Count == 0)
                return sourceValue;

            for (var i = 0; i < links.Count; i++)
            {
                var aLink = (JObject)links[i];
                // Looks up the translation by the same index key GetSourceValue used. Links with
                // no entry keep their original name.
                var tLink = values.GetInnerValue(i.ToString());
                if (tLink != null)
                {
                    aLink["name"] = tLink.Value;
                }
            }

            // Encoded input is written compact and then re-encoded, turning every quote back into
            // &quot;. Plain input comes back indented.
            var modJson = JsonConvert.SerializeObject(links, hasEncodedQuotes ? Formatting.None : Formatting.Indented);

            if (hasEncodedQuotes)
                return modJson.Replace("\"", "&quot;");

            return modJson;
        }
    }
}
