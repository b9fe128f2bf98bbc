/*
 * Submits several translation jobs in one asynchronous call and returns an Umbraco Attempt that
 * wraps the resulting jobs or reports failure.
 */
using Welvemex.TranslationManager.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Providers
{
    public interface IGroupedTranslationProvider
    {
        Task<Attempt<IEnumerable<TranslationJob>>> Submit(IEnumerable<TranslationJob> Jobs);
    }
}
