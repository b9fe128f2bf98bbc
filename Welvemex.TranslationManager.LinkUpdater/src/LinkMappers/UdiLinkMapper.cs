/*
 * Maps content and multinode picker values, which are comma-separated UDI lists. Each UDI in the
 * source value is resolved for the target site, and the results are joined with commas. The target
 * value is only returned when no link resolver is available, so otherwise the source list fully
 * replaces it. Entries that don't convert to a Udi are dropped.
 */
using Welvemex.TranslationManager.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    class UdiLinkMapper : LinkMapperBase, ILinkMapper
    {
        public UdiLinkMapper(LinkResolver linkResolver)
            :base(linkResolver)
        { }

        public bool ReplaceFromSource { get { return true; } }


        public string Name
        {
            get
            {
                return "UDI Link Mapper";
            }
        }

        public string[] Editors
        {
            get
            {
                return new[]
                {
                    // contentpicker (single)
                    "Umbraco.ContentPicker",

                    // multinode picker (multi)
                    "Umbraco.MultiNodeTreePicker",

                    // editors are *2 for 7.6
                    "Umbraco.ContentPicker2",
                    "Umbraco.MultiNodeTreePicker2"

                };
            }
        }

        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {
            // Returns the source, not the target, on a null set or source, because the value is
            // rebuilt from the source.
            if (set == null || sourceValue == null) return sourceValue;

            var sourceAttempt = sourceValue.TryConvertTo<string>();
            if (!sourceAttempt.Success) return sourceValue;

            // Empty entries are removed, so "x,,y" yields two entries, x and y.
            var sourceValues = sourceAttempt.Result.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var newUdi = new List<Udi>();
 
            var resolver = GetLinkResolver();

            if (resolver == null) return targetValue;

            foreach (var sValue in sourceValues)
            {
                var udi = sValue.TryConvertTo<Udi>();
                if (udi.Success)
                {
                    newUdi.Add(resolver.ResolveLink(set, targetSiteId, udi.Result));
                };
            };

            // Joined with each Udi's ToString; an empty source list gives "", and a null from
            // ResolveLink becomes an empty entry between commas.
            return string.Join(",", newUdi);
        }
    }
}
