/*
 * Organises translation properties into groups. It separates the special nodeProps group from
 * ordinary groups and looks up groups and properties. It also adds a property to its group,
 * creating the group when needed and replacing any property with the same alias while keeping that
 * property's Id.
 */
using System.Collections.Generic;
using System.Linq;
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core
{
    public static class TranslationPropertyExtensions
    {
        // finds the node group in the node group list
        public static TranslationPropertyGroup GetNodeGroup(this IEnumerable<TranslationPropertyGroup> groups)
        {
            return groups.FirstOrDefault(x => x.Name.InvariantEquals("nodeProps"));
        }

        // return the node groups we *are* intersted in..
        public static IEnumerable<TranslationPropertyGroup> GetOrdinaryGroups(this IEnumerable<TranslationPropertyGroup> groups)
        {
            // Uses a contains test, so any group whose name includes nodeProps in any case is left
            // out, not only the exact nodeProps group.
            return groups.Where(x => !x.Name.InvariantContains("nodeProps"));
        }

        public static TranslationProperty FindProperty(this IEnumerable<TranslationProperty> properties, string alias)
        {
            return properties.FirstOrDefault(x => x.Alias.InvariantEquals(alias));
        }

        public static TranslationPropertyGroup FindGroup(this IEnumerable<TranslationPropertyGroup> groups, string groupName)
        {
            // Matches only groups whose Name is exactly the safe-file-name form of groupName, with
            // a case-sensitive comparison.
            return groups.FirstOrDefault(x => x.Name == groupName.ToSafeFileName());
        }

        public static void AddProperty(this List<TranslationPropertyGroup> groups, TranslationProperty property)
        {

            var thisGroup = groups.FindGroup(property.Group);
            if (thisGroup == null)
            {
                thisGroup = new TranslationPropertyGroup(property.Group);
                groups.Add(thisGroup);
            }

            var thisProp = thisGroup.Properties.FindProperty(property.Alias);
            if (thisProp != null)
            {
                // Copying the old Id keeps the replacement tied to the stored identity of the
                // property it replaces, so re-adding an alias updates rather than duplicates.
                property.Id = thisProp.Id;
                thisGroup.Properties.Remove(thisProp);
            }

            thisGroup.Properties.Add(property);
        }
    }
}
