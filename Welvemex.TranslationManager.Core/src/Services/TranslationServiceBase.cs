using System;
using System.Collections.Generic;
using System.Linq;

using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;
using Umbraco.Core.Services;

using Umbraco.Core.Scoping;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// This is a shared base for the add-on's stored entities. Each call opens its own
    /// auto-completing scope, so every operation commits alone unless it runs inside an outer
    /// scope.
    /// </summary>
    public class TranslationServiceBase<TModel> where TModel : TranslationEntity
    {
        protected readonly ILogger logger;
        protected ITranslationRepository<TModel> baseRepo;
        protected IScopeProvider scopeProvider;

        /// <summary>
        /// get us an query that looks like a query
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <returns></returns>
        protected Umbraco.Core.Persistence.Querying.IQuery<TItem> Query<TItem>()
        {
            // Queries are built from the scope provider's SQL context. They can be built outside a
            // scope, but must be run inside one.
            return scopeProvider.SqlContext.Query<TItem>();
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scopeProvider"></param>
        /// <param name="baseRepo"></param>
        /// <param name="logger"></param>
        public TranslationServiceBase(IScopeProvider scopeProvider, ITranslationRepository<TModel> baseRepo, ILogger logger)
        {
            this.scopeProvider = scopeProvider;
            this.logger = logger;
            this.baseRepo = baseRepo;
        }

        /// <summary>
        /// gets an item of TModel with a given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual TModel Get(int id)
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                return baseRepo.Get(id);
            }
        }

        /// <summary>
        /// Gets all the items of TModel
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<TModel> GetAll(params int[] ids)
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                // Whether an empty ids array means all items depends on the repository's GetAll.
                return baseRepo.GetAll(ids);
            }
        }

        /// <summary>
        /// gets all the the items of base type model paged
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public virtual Umbraco.Core.Models.PagedResult<TModel> GetAllPages(int page, int pageSize, params int[] ids)
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                return baseRepo.GetAllPaged(page, pageSize, ids);
            }
        }

        /// <summary>
        /// Saves an item of TModel
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual TModel Save(TModel item)
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                return baseRepo.Save(item);
            }
        }

        /// <summary>
        /// deletes an item
        /// </summary>
        /// <param name="item"></param>
        public virtual void Delete(TModel item)
        {
            // Only the id is logged. A null item throws here before any scope is opened.
            logger.Debug<TModel>("Deleting {0}", item.Id);

            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                baseRepo.Delete(item);
            }
        }

        /// <summary>
        /// deletes an item, by it's id
        /// </summary>
        /// <param name="id"></param>
        public virtual void Delete(int id)
        {
            logger.Debug<TModel>("Deleting {0}", id);

            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                baseRepo.Delete(id);
            }
        }

        /// <summary>
        /// deletes items by ID
        /// </summary>
        /// <param name="ids"></param>
        public virtual void Delete(params int[] ids)
        {
            // ids are joined with commas, so an empty array logs "Deleting " with no ids.
            logger.Debug<TModel>("Deleting {0}", string.Join<int>(",", ids));

            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                baseRepo.Delete(ids);
            }
        }

        /// <summary>
        /// count how many set's we have
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                return baseRepo.Count();
            }
        }
    }
}
