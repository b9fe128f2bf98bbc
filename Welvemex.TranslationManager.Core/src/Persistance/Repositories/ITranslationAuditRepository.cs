/*
 * Audit item store that extends the generic translation repository with one extra query,
 * GetByJobId, for the audit items recorded against a job id.
 */
using System.Collections.Generic;

using Welvemex.TranslationManager.Core.Persistance;
using Welvemex.TranslationManager.Core.Persistance.Repositories;

using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    public interface ITranslationAuditRepository : ITranslationRepository<TranslationAuditItem>
    {
        IEnumerable<TranslationAuditItem> GetByJobId(int jobId);
    }
}
