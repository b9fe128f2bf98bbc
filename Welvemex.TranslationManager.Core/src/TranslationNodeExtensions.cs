/*
 * Reports whether a translation node has any property groups, and whether any target value in it,
 * at any nesting depth, is marked as translated.
 */
using System.Linq;

using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core
{
    public static class TranslationNodeExtensions
    {
        public static bool HasValues(this TranslationNode node)
        {
            return (node.Groups != null && node.Groups.Count > 0);
        }

        public static bool AnyTranslated(this TranslationNode node)
        {
            // Assumes Groups is not null; HasValues can be checked first.
            return node.Groups.SelectMany(x => x.Properties).Any(y => y.Target.AnyTranslated());
        }
        public static bool AnyTranslated(this TranslationValue value)
        {
            if (value.Translated) return true;

            if (value.HasChildValues())
            {
                // Recurses through the inner values, so one translated leaf deep inside a nested
                // value makes the whole value count as translated.
                return value.InnerValues.Any(x => x.Value.AnyTranslated());
            }

            return false;
        }
    }
}
