using System;

using Welvemex.TranslationManager.Core.Persistance;
using Welvemex.TranslationManager.Core.Persistance.Repositories;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    /// <summary>
    /// Interface to add the ability to fetch items by its guid. 
    /// </summary>
    public interface ITranslationKeyRepository<TModel> : ITranslationRepository<TModel>
    {
        /// <summary>
        /// Fetches an item by its Guid key, in addition to the base lookups.
        /// </summary>
        TModel GetByKey(Guid key);
    }
}
