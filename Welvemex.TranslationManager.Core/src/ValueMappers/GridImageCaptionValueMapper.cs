/*
 * Handles the grid media control, whose JSON value may carry a caption and altText next to the
 * image data. GetSourceValue exposes each non-blank one as a child value keyed "caption" or "alt"
 * under a path ending in Image. GetTargetValue writes any child found under those keys back into
 * the same JSON fields and serialises the result, leaving the other fields in place.
 */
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
    public class GridImageCaptionValueMapper : BaseValueMapper, IValueMapper, IPropertyValueMapper
    {
        public GridImageCaptionValueMapper(IContentService contentService, IDataTypeService dataTypeService, IContentTypeService contentTypeService, ILogger logger)
            : base(contentService, dataTypeService, contentTypeService, logger)
        { }

        public string Name => "Grid Image Captions";
        public override string[] Editors => new string[] { "Umbraco.Grid.Media" };

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
            => GetSourceValue(displayName, propertyTypeAlias, string.Empty, value, culture);

        /// <summary>
        /// Returns null for a null or unconvertible value, for JSON that deserialises to null, and
        /// for images with neither a caption nor alt text, so such controls are left out of the
        /// translation.
        /// </summary>
        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, string path, object value, CultureInfoView culture)
        {
            if (value == null) return null;

            var att = value.TryConvertTo<string>();
            if (!att.Success) return null;

            logger.Debug<GridImageCaptionValueMapper>("GetSource: {0}", att.Result);

            var json = JsonConvert.DeserializeObject<JToken>(att.Result);
            if (json == null) return null;

            var caption = json.Value<string>("caption");
            var alt = json.Value<string>("altText");

            var pathDataName = path.AppendPath("Image");

            if (!string.IsNullOrWhiteSpace(caption) || !string.IsNullOrWhiteSpace(alt))
            {
                var translationValue = new TranslationValue(displayName, propertyTypeAlias, pathDataName);

                if (!string.IsNullOrWhiteSpace(caption))
                {
                    // Each child carries its text in Value and a display name ending in " -
                    // caption" or " - alt text"; its path becomes Image/Caption or Image/Alt under
                    // the given path.
                    var captionTransalation = new TranslationValue(displayName + " - caption", propertyTypeAlias, pathDataName.AppendPath("Caption"))
                    {
                        Value = caption
                    };
                    translationValue.InnerValues.Add("caption", captionTransalation);
                }

                if (!string.IsNullOrWhiteSpace(alt))
                {
                    var altTranslation = new TranslationValue(displayName + " - alt text", propertyTypeAlias, pathDataName.AppendPath("Alt"))
                    {
                        Value = alt
                    };
                    translationValue.InnerValues.Add("alt", altTranslation);
                }

                return translationValue;
            }

            return null;
        }

        /// <summary>
        /// Unlike the grid mapper, returns null rather than the input when the source is null or
        /// cannot be converted.
        /// </summary>
        public object GetTargetValue(string propertyTypeAlias, object sourceValue, TranslationValue values, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            if (sourceValue == null) return null;

            var att = sourceValue.TryConvertTo<string>();
            if (!att.Success) return null;

            logger.Debug<GridImageCaptionValueMapper>("GetSource: {0}", att.Result);

            var json = JsonConvert.DeserializeObject<JToken>(att.Result);
            if (json == null) return null;

            // A field whose child is missing from the translation keeps its source text; a child
            // that is present overwrites the field with its Value.
            if (values.HasChildValues())
            {
                var captionTranslation = values.GetInnerValue("caption");
                if (captionTranslation != null)
                {
                    json["caption"] = captionTranslation.Value;
                }

                var altTranslation = values.GetInnerValue("alt");
                if (altTranslation != null)
                {
                    json["altText"] = altTranslation.Value;
                }
            }

            // Re-serialised with indentation, so the stored text's layout can change even when
            // nothing was translated.
            return JsonConvert.SerializeObject(json, Formatting.Indented);
        }
    }
}
