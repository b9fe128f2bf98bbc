/*
 * Adds Guid key handling to the id-based repository: lookup by the Key column, and a save that
 * assigns a new Guid when the model's key is empty, so the key is set before the row is written.
 */
using NPoco;
using System;
using System.Linq;
using Umbraco.Core.Logging;

using Umbraco.Core.Persistence;
using Umbraco.Core.Scoping;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    public abstract class TranslationRepositoryKeyBase<TDOModel, TModel> : TranslationRepositoryBase<TDOModel, TModel>, ITranslationKeyRepository<TModel>
        where TDOModel : TranslationKeyEntityDto
        where TModel : TranslationKeyEntity
    {

        public TranslationRepositoryKeyBase(IScopeAccessor scopeAccessor, ILogger logger, string tableName) 
            : base(scopeAccessor, logger, tableName)
        {
        }

        public TModel GetByKey(Guid key)
        {
            // Key is bracket-quoted in the SQL text; FirstOrDefault returns the first match or
            // null.
            var sql = GetBaseQuery(false)
                .Where(tableName + ".[Key] = @Key", new { Key = key });

            var dto = Database.FirstOrDefault<TDOModel>(sql);
            if (dto == null)
                return null;

            return ConvertToModel(dto);
        }

        public override TModel Save(TModel item)
        {
            // A key that is already set is kept, so updating an existing item keeps its key.
            if (item.Key == Guid.Empty)
                item.Key = Guid.NewGuid();

            return base.Save(item);
        }
    }
}
