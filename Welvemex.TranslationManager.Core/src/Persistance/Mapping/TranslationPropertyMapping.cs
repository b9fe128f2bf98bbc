/*
 * Converts translation property rows to TranslationProperty models and back. The Source and Target
 * values are stored as JSON text, and all other fields are copied as they are.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal static class TranslationPropertyMapping
    {
        public static TranslationProperty ToModel(this TranslationPropertyDto dto)
        {
            // A null Source or Target column gives a null value. Any other text must be valid JSON
            // for TranslationValue, or deserialisation throws.
            return new TranslationProperty
            {
                Alias = dto.Alias,
                Group = dto.Group,
                Id = dto.Id,
                NodeKey = dto.NodeKey,
                SortOrder = dto.SortOrder,
                Source = Map.FromJson<TranslationValue>(dto.Source),
                Target = Map.FromJson<TranslationValue>(dto.Target)
            };
        }

        public static TranslationPropertyDto ToDto(this TranslationProperty property)
        {
            // A null Source or Target is written as "{}", so it does not come back as a null
            // column.
            return new TranslationPropertyDto
            {
                Alias = property.Alias,
                Group = property.Group,
                Id = property.Id,
                NodeKey = property.NodeKey,
                SortOrder = property.SortOrder,
                Source = Map.ToJson(property.Source),
                Target = Map.ToJson(property.Target)
            };
        }
    }
}
