using Welvemex.TranslationManager.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Umbraco.Core;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    public class RTEInlineLinkMapper : LinkMapperBase, ILinkMapper
    {
        private readonly IContentService contentService;

        public RTEInlineLinkMapper(IContentService contentService, LinkResolver linkResolver)
            : base(linkResolver)
        {
            this.contentService = contentService;
        }

        public string Name
        {
            get
            {
                return "RTE Link Mapper";
            }
        }

        public string[] Editors
        {
            get
            {
                return new[]
                {
                    "Umbraco.TinyMCEv3",
                    "Umbraco.Grid.rte",
                    "Umbraco.TinyMCE"
                };
            }
        }

        /// <summary>
        /// Only the target string is used, so links already in the target HTML are translated in
        /// place.
        /// </summary>
        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {
            if (set == null || targetValue == null) return targetValue;

            var targetAttempt = targetValue.TryConvertTo<string>();
            if (!targetAttempt.Success) return targetValue;

            return UpdateLinkValues(set, targetSiteId, targetAttempt.Result);
        }

        private string UpdateLinkValues(TranslationSet set, int targetSiteId, string value)
        {
            if (set == null || string.IsNullOrWhiteSpace(value)) return value;

            // Matches opening anchor tags only; link text and closing tags are outside the match
            // and left as they are.
            var linkPattern = @"<a[^>]*>";

            if (Regex.IsMatch(value, linkPattern))
            {
                var linkResolver = GetLinkResolver();
                var linkReplaceMap = new Dictionary<string, string>();

                foreach(Match m in Regex.Matches(value, linkPattern))
                {
                    // Union drops pairs equal in both key and value. The same tag appearing twice
                    // with the same rewrite therefore yields one entry before ToDictionary builds
                    // the map.
                    linkReplaceMap = linkReplaceMap.Union(ReplaceLinks(linkResolver, set, targetSiteId, m.Value, true))
                        .ToDictionary(k => k.Key, v => v.Value);
                }

                value = value.ReplaceMany(linkReplaceMap);
            }

            // Runs on the output of the anchor pass. A macro tag never matches the anchor pattern,
            // so each tag is rewritten by at most one pass.
            value = UpdateMacroLinkValues(set, targetSiteId, value);

            return value;
        }

        private string UpdateMacroLinkValues(TranslationSet set, int targetSiteId, string value)
        {
            if(string.IsNullOrWhiteSpace(value)) return value;

            var linkPattern = @"<\?UMBRACO_MACRO[^>]*>";

            if (!Regex.IsMatch(value, linkPattern)) return value;

            var linkResolver = GetLinkResolver();
            var linkReplaceMap = new Dictionary<string, string>();

            foreach (Match m in Regex.Matches(value, linkPattern))
            {
                // Passes false for title lookup, so macro tags only have their reference replaced.
                linkReplaceMap = linkReplaceMap.Union(ReplaceLinks(linkResolver, set, targetSiteId, m.Value, false))
                    .ToDictionary(k => k.Key, v => v.Value);
            }

            value = value.ReplaceMany(linkReplaceMap);

            return value;
        }

        /// <summary>
        /// Returns a map with at most one entry: the whole tag text mapped to its rewritten text.
        /// The map is empty when the tag has no reference that converts to a Udi. Only the first
        /// reference in the tag is resolved.
        /// </summary>
        private Dictionary<string, string> ReplaceLinks(LinkResolver resolver, TranslationSet set, int targetSiteId, string value, bool doTitleLookup)
        {
            var replaceMap = new Dictionary<string, string>();

            var linkRegex = $"(umb://)\\w+\\/[a-f0-9]+";
            var titleRegex = $"title=\"[^\"]+\"";

            if(Regex.IsMatch(value, linkRegex))
            {
                var replacedValue = value;
                var item = Regex.Match(value, linkRegex);
                if (item != null)
                {
                    var udiAttempt = item.Value.TryConvertTo<Udi>();
                    if (udiAttempt.Success)
                    {
                        var targetUdi = resolver.ResolveLink(set, targetSiteId, udiAttempt.Result);
                        // String.Replace swaps every occurrence of the reference within this tag,
                        // not just the first.
                        replacedValue = replacedValue.Replace(item.Value, targetUdi.ToString());

                        if (doTitleLookup)
                        {
                            // The title is found in the original tag text. Replacing the reference
                            // does not touch that attribute text, so Replace on replacedValue
                            // still finds it.
                            var titleItem = Regex.Match(value, titleRegex);
                            // An anchor without a title gets none.
                            if (titleItem.Success)
                            {
                                if (targetUdi is GuidUdi nodeUdi)
                                {
                                    var targetNode = contentService.GetById(nodeUdi.Guid);
                                    if (targetNode != null)
                                    {
                                        var titleText = $"title=\"{targetNode.Name}\"";
                                        replacedValue = replacedValue.Replace(titleItem.Value, titleText);
                                    }
                                }
                            }
                        }
                                                                     
                        // The key is the whole original tag, so the later replacement only changes
                        // text identical to this tag.
                        replaceMap.Add(value, replacedValue);
                    }
                }
            }

            return replaceMap;
        }
    }
}
