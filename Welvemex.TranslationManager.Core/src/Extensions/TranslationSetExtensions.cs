/*
 * Helpers that test a translation set against a document type alias and select the set's sites
 * that match the given sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Extensions
{
	public static class TranslationSetExtensions
	{
		public static bool IsDocTypeToIgnore(this TranslationSet set, string alias)
		{
			// IgnoreDocTypes is split into a delimited list and compared case-insensitively.
			return set.IgnoreDocTypes.ToDelimitedList().InvariantContains(alias);
		}

		[Obsolete("You should check sites by id and cultureid to be sure")]
		public static List<TranslationSetSite> GetIncludedSites(this TranslationSet set, int[] siteIds)
		{
			return set.Sites.Where(x => siteIds.Contains(x.Id)).ToList();
		}

		public static List<TranslationSetSite> GetIncludedSites(this TranslationSet set, SiteDetail[] sites)
		{
			// A site counts only when both its id and its culture name match, so one site id
			// appearing in two cultures is selected separately for each.
			return set.Sites.Where(x => sites.Any(s => s.SiteId == x.Id && s.CultureName == x.CultureName)).ToList();
		}
	}
}
