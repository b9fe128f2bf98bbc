/*
 * Extends IValueMapper with a GetSourceValue overload that also takes a path string, next to the
 * display name, alias, value and culture of the base overload.
 */
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public interface IPropertyValueMapper : IValueMapper
    {
        TranslationValue GetSourceValue(
            string displayName,
            string propertyTypeAlias,
            string path,
            object value,
            CultureInfoView culture);
    }
}
