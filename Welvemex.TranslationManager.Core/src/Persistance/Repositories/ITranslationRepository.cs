/*
 * Generic persistence contract for any model type, extended by the node, property and
 * set-notification repositories.
 */
using System.Collections.Generic;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    public interface ITranslationRepository<TModel>
    {
        TModel Get(int id);

        IEnumerable<TModel> GetAll(params int[] ids);

        Umbraco.Core.Models.PagedResult<TModel> GetAllPaged(int page, int pageSize, params int[] ids);

        TModel Save(TModel item);

        void Delete(TModel item);
        /// <summary>
        /// A call with one int binds this overload rather than the params form below, because C#
        /// prefers the non-expanded signature.
        /// </summary>
        void Delete(int id);
        void Delete(params int[] ids);

        int Count();
    }
}
