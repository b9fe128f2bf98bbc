/*
 * Converts translation set rows to TranslationSet models and back. Each field is copied one for
 * one except two. The culture is stored by name through Map.ToCulture and Map.FromCulture. The
 * Sites list is stored as JSON text.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;
using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal static class TranslationSetMapping
    {
        public static TranslationSet ToModel(this TranslationSetDto dto)
        {
            // A null Sites column leaves Sites null. Other text is deserialised into a List of
            // TranslationSetSite and must be valid JSON for it. An empty CultureName gives an
            // empty CultureInfoView.
            return new TranslationSet
            {
                Id = dto.Id,
                Key = dto.Key,
                AutoSend = dto.AutoSend,
                CopyOnCreate = dto.CopyOnCreate,
                IgnoreDocTypes = dto.IgnoreDocTypes,
                MasterId = dto.MasterId,
                Name = dto.Name,
                Properties = dto.Properties,
                ProviderKey = dto.ProviderKey,
                TranslateNodeName = dto.TranslateNodeName,
                Culture = Map.ToCulture(dto.CultureName),
                Sites = Map.FromJson<List<TranslationSetSite>>(dto.Sites),
                MultiLingualProperties = dto.MultiLingualProperties,
                AutoApprove = dto.AutoApprove,
                UseRegExProperties = dto.UseRegExProperties,
            };
        }

        public static TranslationSetDto ToDto(this TranslationSet set)
        {
            // Map.ToJson writes a null Sites list as "{}" and any other list as a JSON array. A
            // null Culture is written as an empty name.
            return new TranslationSetDto
            {
                Id = set.Id,
                Key = set.Key,
                AutoSend = set.AutoSend,
                CopyOnCreate = set.CopyOnCreate,
                CultureName = Map.FromCulture(set.Culture),
                IgnoreDocTypes = set.IgnoreDocTypes,
                MasterId = set.MasterId,
                Name = set.Name,
                TranslateNodeName = set.TranslateNodeName,
                Sites = Map.ToJson(set.Sites),
                Properties = set.Properties,
                ProviderKey = set.ProviderKey,
                MultiLingualProperties = set.MultiLingualProperties,
                AutoApprove = set.AutoApprove,
                UseRegExProperties = set.UseRegExProperties,
            };
        }
    }
}
