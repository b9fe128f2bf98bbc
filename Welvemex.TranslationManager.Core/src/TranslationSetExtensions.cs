/*
 * Answers questions about a translation set: whether a doc type is ignored, which of its sites
 * match a selection, and whether every site is the master itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core
{
    public static class TranslationSetExtensions
    {
        public static bool IsDocTypeToIgnore(this TranslationSet set, string alias)
        {
            // IgnoreDocTypes is a comma-separated string; the alias is matched case-insensitively
            // against its entries.
            return set.IgnoreDocTypes.ToDelimitedList(",").InvariantContains(alias);
        }

        [Obsolete("You should check sites by id and cultureid to be sure")]
        public static List<TranslationSetSite> GetIncludedSites(this TranslationSet set, int[] siteIds)
        {
            return set.Sites.Where(x => siteIds.Contains(x.Id)).ToList();
        }

        public static List<TranslationSetSite> GetIncludedSites(this TranslationSet set, SiteDetail[] sites)
        {
            // A site matches only when its id and culture name both match the same entry, so one
            // node in two cultures is told apart.
            return set.Sites.Where(x => sites.Any(s => s.SiteId== x.Id &&
                            x.CultureName.InvariantEquals(s.CultureName))).ToList();
        }

        public static bool IsLoopbackSet(this TranslationSet set)
        {
            // With no sites at all, All returns true, so an empty set also counts as loopback.
            return set.Sites.All(x => x.Id == set.MasterId);
        }
    }
}
