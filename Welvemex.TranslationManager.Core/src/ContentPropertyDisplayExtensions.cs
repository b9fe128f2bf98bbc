/*
 * Reads a typed value from back-office content property displays by alias, matching the alias
 * case-insensitively and falling back to a default when the property is missing.
 */
using System.Collections.Generic;
using System.Linq;

using Umbraco.Core;
using Umbraco.Web.Models.ContentEditing;

namespace Welvemex.TranslationManager.Core
{
    internal static class ContentPropertyDisplayExtensions
    {
        internal static TObject GetPropertyValue<TObject>(this IEnumerable<ContentPropertyDisplay> properties, string alias)
        {
            return GetPropertyValue(properties, alias, default(TObject));
        }

        internal static TObject GetPropertyValue<TObject>(this IEnumerable<ContentPropertyDisplay> properties, string alias, TObject defaultValue)
        {
            var prop = properties.FirstOrDefault(x => x.Alias.InvariantEquals(alias));
            if (prop is null) return defaultValue;

            // Uses Umbraco's TryConvertTo, so a value that won't convert yields the default
            // instead of throwing.
            var result = prop.Value.TryConvertTo<TObject>();
            return result.Success ? result.Result : defaultValue;
        }
    }
}
