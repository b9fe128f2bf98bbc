/*
 * Converts translation job rows to TranslationJob models and back. Most fields are copied as they
 * are. Status is stored as an int, the source and target cultures are stored as culture names
 * through Map, and the job options are stored as JSON text.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal static class TranslationJobMapping
    {
        public static TranslationJob ToModel(this TranslationJobDto dto)
        {
            // Status is cast from int to JobStatus with no range check. An empty culture name
            // gives an empty CultureInfoView, and an unknown name throws. A null Options column
            // gives null options.
            return new TranslationJob
            {
                Id = dto.Id,
                Key = dto.Key,
                Created = dto.Created,
                Submitted = dto.Submitted,
                Received = dto.Received,
                Status = (JobStatus)dto.Status,
                SetKey = dto.SetKey,
                Name = dto.Name,
                ProviderKey = dto.ProviderKey,
                ProviderName = dto.ProviderName,
                ProviderProperties = dto.ProviderProperties,
                SourceCulture = Map.ToCulture(dto.SourceCultureName),
                TargetCulture = Map.ToCulture(dto.TargetCultureName),
                UserId = dto.UserId,
                Options = Map.FromJson<JobOptions>(dto.Options),
                GroupId = dto.GroupId
            };
        }

        public static TranslationJobDto ToDto(this TranslationJob model)
        {
            // A missing culture is written as an empty name. Null options are written as "{}", so
            // a job saved without options reads back from that text rather than from a null
            // column.
            return new TranslationJobDto
            {
                Id = model.Id,
                Key = model.Key,
                Created = model.Created,
                Submitted = model.Submitted,
                Received = model.Received,
                Status = (int)model.Status,
                SetKey = model.SetKey,
                Name = model.Name,
                ProviderKey = model.ProviderKey,
                ProviderName = model.ProviderName,
                ProviderProperties = model.ProviderProperties,
                SourceCultureName = Map.FromCulture(model.SourceCulture),
                TargetCultureName = Map.FromCulture(model.TargetCulture),
                UserId = model.UserId,
                Options = Map.ToJson(model.Options),
                GroupId = model.GroupId
            };
        }
    }
}
