/*
 * Lookup helpers for translation property groups and properties, all using case-insensitive name
 * or alias matching.
 */
using System.Collections.Generic;
using System.Linq;
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Extensions
{
	public static class LookupExtensions
	{
		public static TranslationPropertyGroup GetNodeGroup(this IEnumerable<TranslationPropertyGroup> groups)
		{
			// Returns null when no group is named exactly nodeProps.
			return groups.FirstOrDefault(x => x.Name.InvariantEquals("nodeProps"));
		}

		public static IEnumerable<TranslationPropertyGroup> GetOrdinaryGroups(this IEnumerable<TranslationPropertyGroup> groups)
		{
			// This uses contains rather than equality, so a group whose name merely includes
			// nodeProps is left out here, yet GetNodeGroup would not return it.
			return groups.Where(x => !x.Name.InvariantContains("nodeProps"));

		}

		public static TranslationProperty FindProperty(this IEnumerable<TranslationProperty> properties, string alias)
		{
			return properties.FirstOrDefault(x => x.Alias.InvariantEquals(alias));
		}
	}
}
