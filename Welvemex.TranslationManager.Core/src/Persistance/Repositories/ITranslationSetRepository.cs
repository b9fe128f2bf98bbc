using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    /// <summary>
    /// Translation sets, fetched by id or by key.
    /// </summary>
    public interface ITranslationSetRepository : ITranslationKeyRepository<TranslationSet>
    {
    }
}
