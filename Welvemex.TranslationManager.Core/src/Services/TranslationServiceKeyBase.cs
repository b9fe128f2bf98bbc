using System;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;
using Umbraco.Core.Logging;
using Umbraco.Core.Scoping;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// Base service for entities that can also be looked up by a Guid key, alongside the integer id
    /// handled by the base class.
    /// </summary>
    public class TranslationServiceKeyBase<TModel> : TranslationServiceBase<TModel>
        where TModel : TranslationKeyEntity
    {
        protected ITranslationKeyRepository<TModel> keyRepo;
        public TranslationServiceKeyBase(IScopeProvider scopeProvider, ITranslationKeyRepository<TModel> keyRepo, ILogger logger)
            : base(scopeProvider, keyRepo, logger)
        {
            this.keyRepo = keyRepo;
        }

        /// <summary>
        /// The scope is opened only so the repository read runs inside an ambient scope; nothing is
        /// written, and it completes so an outer scope is not rolled back.
        /// </summary>
        public virtual TModel GetByKey(Guid key)
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                return keyRepo.GetByKey(key);
            }
        }
    }
}
