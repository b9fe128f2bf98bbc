/*
 * Converts translation node rows to TranslationNode models and back. Ids, keys, dates, the
 * dictionary flag and the master and target node references are copied one for one. Status goes
 * through an int cast, and the culture is stored by name.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal static class TranslationNodeMapping
    {
        public static TranslationNode ToModel(this TranslationNodeDto dto)
        {
            // NodeStatus is cast from the stored int with no range check. Map.ToCulture turns an
            // empty CultureName into an empty CultureInfoView, not null.
            return new TranslationNode
            {
                Id = dto.Id,
                Key = dto.Key,
                Created = dto.Created,
                Updated = dto.Updated,
                Status = (NodeStatus)dto.Status,
                SetKey = dto.SetKey,
                Culture = Map.ToCulture(dto.CultureName),
                ContentVersionId = dto.ContentVersionId,
                IsDictionary = dto.IsDictionary,
                MasterNodeId = dto.MasterNodeId,
                MasterNodeName = dto.MasterNodeName,
                TargetNodeId = dto.TargetNodeId,
                TargetNodeName = dto.TargetNodeName
            };
        }

        public static TranslationNodeDto ToDto(this TranslationNode model)
        {
            // A null Culture is written as an empty string. ToModel later reads that back as an
            // empty CultureInfoView rather than null.
            return new TranslationNodeDto
            {
                Id = model.Id,
                Key = model.Key,
                Created = model.Created,
                Updated = model.Updated,
                Status = (int)model.Status,
                SetKey = model.SetKey,
                CultureName = Map.FromCulture(model.Culture),
                ContentVersionId = model.ContentVersionId,
                IsDictionary = model.IsDictionary,
                MasterNodeId = model.MasterNodeId,
                MasterNodeName = model.MasterNodeName,
                TargetNodeId = model.TargetNodeId,
                TargetNodeName = model.TargetNodeName
            };
        }
    }
}
