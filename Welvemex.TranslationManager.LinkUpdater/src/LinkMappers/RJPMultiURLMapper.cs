/*
 * Rewrites multi-URL picker values, which are JSON arrays of link objects, so each link's "udi"
 * points at the item resolved for the target site. For content links, the "url" is also refreshed
 * from the published cache. Source and target arrays are paired by index. Source entries past the
 * target's length are skipped, as are entries whose udi is missing, unparseable or unresolved. If
 * either array can't be read, the target value is returned as it came in.
 */
using Welvemex.TranslationManager.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Umbraco.Core;
using Umbraco.Web.PublishedCache;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    public class RJPMultiURLMapper : LinkMapperBase, ILinkMapper
    {
        private IPublishedSnapshotAccessor publishedSnapshotAccessor;

        public RJPMultiURLMapper(LinkResolver linkResolver, IPublishedSnapshotAccessor publishedSnapshotAccessor)
            :base(linkResolver)
        {
            this.publishedSnapshotAccessor = publishedSnapshotAccessor;
        }

        public string Name
        {
            get
            {
                return "RJP Multi URL Links";
            }
        }

        public string[] Editors
        {
            get
            {
                return new[]
                {
                    "RJP.MultiUrlPicker",
                    "Umbraco.MultiUrlPicker"
                };
            }
        }

        public bool ReplaceFromSource
        {
            get
            {
                return false;
            }
        }

        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {
            if (set == null || sourceValue == null) return targetValue;

            var targetData = GetJArray(targetValue);
            if (!targetData.Success) return targetValue;

            var sourceData = GetJArray(sourceValue);
            if (!sourceData.Success) return targetValue;

            var linkResolver = GetLinkResolver();
            if (linkResolver == null) return targetValue;

            // Loops over the source but only touches indexes the target also has; with 3 source
            // links and 2 target links, target indexes 0 and 1 are updated.
            for(int i = 0; i < sourceData.Result.Count; i++)
            {
                if (targetData.Result.Count > i)
                {
                    var item = sourceData.Result[i].Value<string>("udi");
                    if (item == null) continue;


                    var udiAttempt = item.TryConvertTo<Udi>();
                    if (!udiAttempt.Success) continue;


                    var targetUdi = linkResolver.ResolveLink(set, targetSiteId, udiAttempt.Result);
                    if (targetUdi == null) continue;

                    // The udi comes from resolving the source entry, so whatever udi the target
                    // entry held at that index is overwritten.
                    targetData.Result[i]["udi"] = targetUdi.ToString();

                    if (targetUdi is GuidUdi nodeUdi)
                    {
                        var targetUrl = GetUrl(nodeUdi);
                        if (!string.IsNullOrWhiteSpace(targetUrl))
                            targetData.Result[i]["url"] = targetUrl;
                    }
                    
                }
            };

            // Serialized without indentation, unlike the nested-content mapper's output.
            return JsonConvert.SerializeObject(targetData.Result);

        }

        /// <summary>
        /// Fails on an empty array as well as on unconvertible input, so an empty array on either
        /// side makes the caller return the target unchanged.
        /// </summary>
        private Attempt<JArray> GetJArray(object value)
        {
            var valueAttempt = value.TryConvertTo<string>();
            if (!valueAttempt.Success) return Attempt.Fail<JArray>(null);

            var data = JsonConvert.DeserializeObject<JArray>(valueAttempt.Result);
            if (data == null || data.Count == 0) return Attempt.Fail(data);

            return Attempt.Succeed(data);
        }
        
        /// <summary>
        /// Reads the current published snapshot, so a node not found there gives "#". Because "#"
        /// is not whitespace, the caller writes it into "url".
        /// </summary>
        private string GetUrl(GuidUdi udi)
        {
            var content = publishedSnapshotAccessor.PublishedSnapshot.Content.GetById(udi.Guid);

            return content?.Url ?? "#";
        }
    }
}
