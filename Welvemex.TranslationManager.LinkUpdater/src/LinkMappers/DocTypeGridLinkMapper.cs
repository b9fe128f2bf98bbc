/*
 * Rewrites links inside one grid control value made by the doctype grid editor. Both values are
 * converted to text, checked to be JSON and parsed into objects, and any failure along the way
 * returns the target unchanged. The document type is found by the alias held in the control JSON,
 * while the properties live in its nested value object, which the base class updates and returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Core;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    using Core.Models;
    using Core.Extensions;
    using Umbraco.Core.Models;

    public class DocTypeGridLinkMapper : LinkMapperNestedBase, ILinkMapper
    {
        private readonly IContentTypeService contentTypeService;

        public DocTypeGridLinkMapper(IContentTypeService contentTypeService, IDataTypeService dataTypeService, LinkResolver linkResolver) : base(dataTypeService, linkResolver)
        {
            this.contentTypeService = contentTypeService;
        }

        public string Name => "DocType Grid Link Mapper";

        public string[] Editors => new string[] { "Umbraco.Grid.doctypegrideditor" };

        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {
            if (set == null || sourceValue == null || targetValue == null)
                return targetValue;

          

            var targetAttempt = targetValue.TryConvertTo<string>();
            if (!targetAttempt.Success)
                return targetValue;

            var sourceAttempt = sourceValue.TryConvertTo<string>();
            if (!sourceAttempt.Success)
                return targetValue;

            if (!targetAttempt.Result.DetectIsJson() || !sourceAttempt.Result.DetectIsJson())
                return targetValue;

            var targetJson = JsonConvert.DeserializeObject<JObject>(targetAttempt.Result);
            if (targetJson == null)
                return targetValue;

            var sourceJson = JsonConvert.DeserializeObject<JObject>(sourceAttempt.Result);
            if (sourceJson == null)
                return targetValue;

            // The returned object is the target's nested value object, not the whole control JSON.
            var result = this.ProcessLinkValue(sourceJson, targetJson, set, targetSiteId);
            if (result == null)
                return targetValue;

            // Writing it back under value keeps the updated properties in the serialized output; a
            // null result, from missing or different document types, has already returned the
            // target unchanged.
            targetJson["value"] = result;
            return JsonConvert.SerializeObject(targetJson, Formatting.Indented);
        }

        protected override IContentType GetDocType(JObject item)
        {
            // The alias is read from the dtgeContentTypeAlias field of the control JSON rather
            // than looked up by a key.
            return JsonBlockExtensions.GetDocTypeByAlias(this.contentTypeService, item, "dtgeContentTypeAlias");
        }

        protected override JObject GetJsonObject(JObject item)
        {
            return item.Value<JObject>("value");
        }
    }
}
