/*
 * Maps related links JSON, an array of link objects, to one translatable caption per link and
 * writes translations back. Source entries are keyed by array index, so the link order must be the
 * same when GetTargetValue reads them back. The raw JSON is written to the debug log in both
 * directions.
 */
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;
using Umbraco.Core.Services;
using Newtonsoft.Json;
using Umbraco.Core.Logging;
using Newtonsoft.Json.Linq;
using Welvemex.TranslationManager.Core.Extensions;



namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class RelatedLinksValueMapper : BaseValueMapper, IValueMapper, IPropertyValueMapper
    {
        public RelatedLinksValueMapper(IContentService contentService, IDataTypeService dataTypeService, IContentTypeService contentTypeService, ILogger logger) :
            base(contentService, dataTypeService, contentTypeService, logger)
        { 
        }

        /// <summary>
        /// The friendly name of the value mapper
        /// </summary>
        public string Name => "Related Links Picker";

        /// <summary>
        /// A list of editors (aliases) that this value mapper handles.
        /// </summary>
        public override string[] Editors => new string[] { "Umbraco.RelatedLinks2", "Umbraco.RelatedLinks" };

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
           => GetSourceValue(displayName, propertyTypeAlias, string.Empty, value, culture);

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, string path, object value, CultureInfoView culture)
        {
            if (value == null) return null;

            var json = value.TryConvertTo<string>();
            if (!json.Success) return null;

            // The converted text goes straight to the JSON parser, with no blank check, JSON check
            // or &quot; decoding.
            var link = json.Result;

            logger.Debug<RelatedLinksValueMapper>("GetSource: {0}", link);

            var links = JsonConvert.DeserializeObject<JArray>(link);
            if (links == null || links.Count == 0)
                return null;

            var t = new TranslationValue(displayName, propertyTypeAlias, path);
            for (var i = 0; i < links.Count; i++)
            {
                var aLink = links[i];

                // Each caption becomes one inner value keyed by its index. With several links the
                // name reads like "Related [0] Name"; with a single link the index is left out.
                var tValue = new TranslationValue($"{displayName} {(links.Count > 1 ? "[" + i.ToString() + "]" : "")} Name", propertyTypeAlias, path.AppendPath(i)) { Value = aLink.Value<string>("caption") };
                t.InnerValues.Add(i.ToString(), tValue);
            }

            return t;
        }

        public object GetTargetValue(string propertyTypeAlias, object sourceValue, TranslationValue values, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            if (sourceValue == null) return sourceValue;

            var json = sourceValue.TryConvertTo<string>();
            if (!json.Success) return sourceValue;

            var link = json.Result;
            logger.Debug<RelatedLinksValueMapper>("GetTarget: {0}", link);
            var links = JsonConvert.DeserializeObject<JArray>(link);
            // An empty array returns null rather than the source value.
            if (links == null || links.Count == 0) return null;

            for (var i = 0; i < links.Count; i++)
            {
                var aLink = links[i];
                var tLink = values.GetInnerValue(i.ToString());
                if (tLink != null)
                {
                    // The translated text is written to both caption and title, so any previous
                    // title is replaced.
                    aLink["caption"] = tLink.Value;
                    aLink["title"] = tLink.Value;
                }
            }


            // Output is always indented JSON.
            return JsonConvert.SerializeObject(links, Formatting.Indented);
        }

    }
}
