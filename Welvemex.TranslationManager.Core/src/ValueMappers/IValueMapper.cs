/*
 * Contract for mapping property values to and from translations. IsMapper decides whether a mapper
 * handles a given Umbraco PropertyType, and GetSourceValue turns a raw value into a
 * TranslationValue for one culture. GetTargetValue builds the value to store from the original
 * source value, the TranslationValue and both the source and target cultures.
 */
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public interface IValueMapper
    {
        string Name { get; }
        string[] Editors { get; }

        bool IsMapper(PropertyType propertyType);

        TranslationValue GetSourceValue(
            string displayName,
            string propertyTypeAlias,
            object value,
            CultureInfoView culture);

        object GetTargetValue(
                string propertyTypeAlias,
                object sourceValue,
                TranslationValue values,
                CultureInfoView sourceCulture,
                CultureInfoView targetCulture);
    }
}
