/*
 * Reads audit items of translation jobs through the shared repository base, which is given the
 * table name. The two one-line mappers convert between the stored DTO and the model, one in each
 * direction.
 */
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Scoping;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Mapping;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    /// <summary>
    /// Stores the job events in the Translate_Audit table.
    /// </summary>
    internal class TranslationAuditRepository : TranslationRepositoryBase<TranslationAuditItemDto, TranslationAuditItem>, ITranslationAuditRepository
    {
        public TranslationAuditRepository(IScopeAccessor scopeAccessor, ILogger logger)
            : base(scopeAccessor, logger, "Translate_Audit")
        {
        }

        /// <summary>
        /// The job's events in the order they were recorded.
        /// </summary>
        public IEnumerable<TranslationAuditItem> GetByJobId(int jobId)
        {
            var sql = GetBaseQuery(false)
                .Where<TranslationAuditItemDto>(x => x.JobId == jobId)
                .OrderBy<TranslationAuditItemDto>(x => x.Id);

            // Fetch runs the query at once, but the conversion to models is deferred, so it runs
            // again each time the result is enumerated.
            return Database.Fetch<TranslationAuditItemDto>(sql).Select(x => ConvertToModel(x));
        }

        #region mappers

        /// <summary>
        /// Both directions delegate to TranslationAuditMappings, so a change to the stored fields
        /// belongs there.
        /// </summary>
        public override TranslationAuditItemDto ConvertToDto(TranslationAuditItem model) => TranslationAuditMappings.ToDto(model);

        public override TranslationAuditItem ConvertToModel(TranslationAuditItemDto dto) => TranslationAuditMappings.ToModel(dto);

        #endregion
    }
}
