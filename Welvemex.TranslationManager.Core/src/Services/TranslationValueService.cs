/*
 * Reads and writes single content property values for translation, handing each value to the
 * mapper registered for the property's type. GetPropertyValue returns the mapper's source form of
 * a value. It returns null when the property is missing, when its culture variation does not match
 * the request, or when no mapper exists. SetPropertyValue converts a translated value back through
 * the mapper into a string and stores it, for the target culture when variant and invariantly
 * otherwise. When no property or mapper is found, it falls back to storing the value's raw
 * contents.
 */
using System.Linq;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.ValueMappers;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.Services
{
    public class TranslationValueService
    {
        private readonly ValueMapperCollection valueMappers;
        private readonly ILogger logger;
        public TranslationValueService(ValueMapperCollection valueMappers, ILogger logger)
        {
            this.valueMappers = valueMappers;
            this.logger = logger;
        }

        public TranslationValue GetPropertyValue(IContent item, string alias, CultureInfoView culture, bool variant)
        {
            // The alias match ignores case.
            var property = item.Properties.FirstOrDefault(x => x.Alias.InvariantEquals(alias));

            if (property == null)
                return null;

            // A variant request needs a property that varies for the culture's name with an empty
            // segment. An invariant request is refused for a property that varies by culture.
            if (variant) // check its variant
            {
                if (!property.PropertyType.SupportsVariation(culture.Name, string.Empty))
                    return null;
            }
            else if (property.PropertyType.VariesByCulture())
                return null;

            var editorAlias = property.PropertyType.PropertyEditorAlias;
            var name = property.PropertyType.Name;

            if (valueMappers.GetMapper(property.PropertyType) != null)
            {
                // The stored value is read as a string, for the culture name when variant or the
                // invariant value when not. The mapper collection then turns it into a
                // TranslationValue.
                var value = item.GetValue<string>(alias, (variant == true ? culture.Name : null));
                return valueMappers.GetMapperSource(name, editorAlias, property.Alias, value, culture);
            }

            // default to this property has no custom mapper state. 
            return null;
        }

        public void SetPropertyValue(IContent item, string alias, string sourceValue, TranslationValue value,
            CultureInfoView sourceCulture, CultureInfoView targetCulture, bool variant)
        {
            if (item == null)
                throw new System.ArgumentNullException(nameof(item));

            var property = item.Properties.FirstOrDefault(x => x.Alias.InvariantEquals(alias));

            if (property != null)
            {
                // we have a valid property (at the moment))
                string editorAlias = property.PropertyType.PropertyEditorAlias;

                // Only the variant case is checked here. A target culture the property does not
                // support is logged, and nothing is set.
                if (variant) // check its variant
                {
                    if (!property.PropertyType.SupportsVariation(targetCulture.Name, string.Empty))
                    {
                        logger.Warn<TranslationValueService>("Cannot set value of {0} in culture {1} its not supported", alias, targetCulture.Name);
                        return;
                    }
                }

                var mapper = valueMappers.GetMapper(property.PropertyType);
                if (mapper != null)
                {
                    var targetValue = mapper.GetTargetValue(editorAlias, sourceValue, value, sourceCulture, targetCulture);
                    // The mapper's result must convert to a string before it is stored. A failed
                    // conversion is logged and leaves the property unchanged. Whenever a mapper is
                    // found, the method returns here and skips the fallback below.
                    var setTargetValue = targetValue.TryConvertTo<string>();
                    if (setTargetValue.Success)
                    {
                        logger.Debug<TranslationValueService>("Source: {name} {property} : {source}", item.Name, alias, sourceValue);
                        logger.Debug<TranslationValueService>("Target: {name} {property} : {target}", item.Name, alias, setTargetValue.Result);

                        item.SetValue(alias, setTargetValue.Result, variant == true ? targetCulture.Name : null);
                    }
                    else
                    {
                        logger.Warn<TranslationValueService>($"Failed to Map {targetValue} to string");
                    }
                    return;
                }
                else
                {
                    logger.Warn<TranslationValueService>("Unable to find mapper for " + editorAlias);
                }
            }

            // Reached when the property is missing or has no mapper. Inner values are joined with
            // commas, e.g. inner values 12 and 15 become "12,15"; otherwise the plain Value is
            // stored. A null value leaves the item unchanged.
            if (value != null)
            {
                // may be a custom type (not on the content) with translation 
                // fields. 
                if (value.InnerValues != null
                    && value.InnerValues.Any())
                {
                    var targetValue = value.InnerValues.Select(x => x.Value.ToString());
                    item.SetValue(alias, string.Join(",", targetValue), variant == true ? targetCulture.Name : null);
                }
                else
                {
                    item.SetValue(alias, value.Value, variant == true ? targetCulture.Name : null);
                }
            }
        }

    }
}
