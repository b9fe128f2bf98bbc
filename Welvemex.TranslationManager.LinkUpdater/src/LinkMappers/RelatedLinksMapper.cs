/*
 * Rewrites related-links values, JSON arrays whose entries carry an "isInternal" flag, so internal
 * links point at content resolved for the target site. Source and target arrays must be non-empty
 * and of equal length, and are paired by index. Only pairs where both entries are internal change.
 * The resolved UDI goes into both "internal" and "link", and when the target content exists, its
 * name goes into "internalName". Other entries, and those whose source "internal" value doesn't
 * convert to a Udi, stay as they were in the target.
 */
using Welvemex.TranslationManager.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    public class RelatedLinksMapper : LinkMapperBase, ILinkMapper
    {
        private readonly IContentService contentService;
        public RelatedLinksMapper(LinkResolver linkResolver, IContentService contentService)
            :base(linkResolver)
        {
            this.contentService = contentService;
        }

        public string Name
        {
            get
            {
                return "Releated Links Mapper";
            }
        }

        public bool ReplaceFromSource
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
                    "Umbraco.RelatedLinks2"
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

            var sourceData = JsonConvert.DeserializeObject<JArray>(sourceAttempt.Result);

            if (sourceData == null || sourceData.Count == 0) return targetValue;

            var targetData = JsonConvert.DeserializeObject<JArray>(targetAttempt.Result);

            if (targetData == null || targetData.Count == 0) return targetValue;

            var linkResolver = GetLinkResolver();
            if (linkResolver == null) return targetValue;

            if (targetData.Count != sourceData.Count) return targetValue;

            for (int i = 0; i < targetData.Count; i++)
            {
                // Both sides must be internal; if the target entry at this index is an external
                // link, it stays external.
                if (sourceData[i].Value<bool>("isInternal") && targetData[i].Value<bool>("isInternal"))
                {
                    var udi = sourceData[i].Value<string>("internal").TryConvertTo<Udi>();
                    if (udi.Success)
                    {
                        var targetUdi = linkResolver.ResolveLink(set, targetSiteId, udi.Result);
                        targetData[i]["internal"] = targetUdi.ToString();
                        targetData[i]["link"] = targetUdi.ToString();

                        if (targetUdi is GuidUdi guidUdi)
                        {
                            // The name is taken from IContentService, so "internalName" follows
                            // the target node's stored name.
                            var targetContent = contentService.GetById(guidUdi.Guid);
                            if (targetContent != null)
                            {
                                targetData[i]["internalName"] = targetContent.Name;
                            }
                        }
                    }

                }
            }


                // Serialized without indentation, whatever the incoming formatting was.
                return JsonConvert.SerializeObject(targetData);
        }
      
    }
}
