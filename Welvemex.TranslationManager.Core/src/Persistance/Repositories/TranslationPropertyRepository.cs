/*
 * Reads and deletes translation property rows in the Translate_Properties table by the NodeKey of
 * the node they belong to, and gives the base repository conversions between database DTOs and
 * models through TranslationPropertyMapping.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Mapping;
using Welvemex.TranslationManager.Core.Persistance.Models;

using NPoco;
using System;
using System.Collections.Generic;
using System.Linq;

using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Scoping;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    class TranslationPropertyRepository : TranslationRepositoryBase<TranslationPropertyDto, TranslationProperty>, ITranslationPropertyRepository
    {
        public TranslationPropertyRepository(IScopeAccessor scopeAccessor, ILogger logger)
            :base(scopeAccessor, logger, "Translate_Properties")
        {
        }

        public IEnumerable<TranslationProperty> GetByNodeKey(Guid key)
        {
            // Matches on NodeKey only, so an unknown key yields an empty sequence.
            var sql = GetBaseQuery(false)
                    .Where<TranslationPropertyDto>(x => x.NodeKey == key);

            var dtos = Database.Fetch<TranslationPropertyDto>(sql);
            // Select is lazy, so mapping reruns each time the result is enumerated.
            return dtos.Select(x => TranslationPropertyMapping.ToModel(x));            
        }

        public void DeleteByNodeKey(Guid key)
        {
            using (var t = Database.GetTransaction())
            {
                logger.Debug<TranslationPropertyRepository>("Removing properties for NodeKey {key}", key);
                // Removes every row for the key in one statement, with @0 binding the key as a
                // parameter; the delete commits only when Complete runs.
                Database.Execute("DELETE FROM Translate_Properties where nodeKey = @0", key);
                
                t.Complete();
            }
        }

        public override TranslationPropertyDto ConvertToDto(TranslationProperty model)
        {
            return TranslationPropertyMapping.ToDto(model);
        }

        public override TranslationProperty ConvertToModel(TranslationPropertyDto dto)
        {
            return TranslationPropertyMapping.ToModel(dto);
        }
    }
}
