/*
 * Rewrites links inside nested-content values. Source and target are parsed as JSON arrays and
 * paired by index. Each pair of items goes to ProcessLinkValue from LinkMapperNestedBase, and the
 * processed target array is serialized back. The two overrides give the base class the item object
 * itself and its document type, found by the alias in the item's "ncContentTypeAlias" property.
 * Null, unconvertible or non-JSON input, or arrays of different lengths, return the incoming
 * target value unchanged.
 */
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    public class NestedLinkMapper : LinkMapperNestedBase, ILinkMapper
    {
        public readonly IContentTypeService contentTypeService;
        public NestedLinkMapper(IContentTypeService contentTypeService, IDataTypeService dataTypeService, LinkResolver linkResolver)
            :base(dataTypeService, linkResolver)
        {
            this.contentTypeService = contentTypeService;
        }

        public string Name
        {
            get
            {
                return "Nested Content Link Mapper";
            }
        }
        public bool DirectMapper
        {
            get
            {
                return false;
            }
        }

        public string[] Editors
        {
            get
            {
                return new[]
                {
                    "Our.Umbraco.NestedContent",
                    "Umbraco.NestedContent"
                };
            }
        }

        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {
            if (set == null || sourceValue == null || targetValue == null) return targetValue;

            var targetAttempt = targetValue.TryConvertTo<string>();
            if (!targetAttempt.Success) return targetValue;

            var sourceAttempt = sourceValue.TryConvertTo<string>();
            if (!sourceAttempt.Success) return targetValue;

            if (!sourceAttempt.Result.DetectIsJson() || !targetAttempt.Result.DetectIsJson()) return targetValue;

            var targetObject = JsonConvert.DeserializeObject<JArray>(targetAttempt.Result);
            if (targetObject == null) return targetValue;

            var sourceObject = JsonConvert.DeserializeObject<JArray>(sourceAttempt.Result);

            if (sourceObject == null) return targetValue;
            // Items are paired purely by position, so equal counts are required; a source with 3
            // items and a target with 2 returns the target untouched.
            if (targetObject.Count != sourceObject.Count) return targetValue;

            for (int i = 0; i < targetObject.Count; i++)
            {
                var sourceItem = sourceObject[i];
                var targetItem = targetObject[i];

                // Array entries that are not JSON objects reach ProcessLinkValue as null through
                // the as casts. A null result keeps the original target item.
                var targetProcessed = ProcessLinkValue(sourceItem as JObject, targetItem as JObject, set, targetSiteId);

                if (targetProcessed != null)
                    targetObject[i] = targetProcessed;
            };

            // The array is re-serialized indented even when no item changed, so the returned
            // string's formatting can differ from the stored one.
            return JsonConvert.SerializeObject(targetObject, Formatting.Indented);
        }

        protected override JObject GetJsonObject(JObject item)
        {
            return  item;
        }

        protected override IContentType GetDocType(JObject item)
        {
            return contentTypeService.GetDocTypeByAlias(item, "ncContentTypeAlias");
        }
    }
}
