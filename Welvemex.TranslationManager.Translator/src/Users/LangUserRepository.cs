/*
 * Runs NPoco queries against the Translator_Users table that links users to cultures. Every query
 * starts from GetBaseQuery, which selects all columns. Each method reads the database and SQL
 * context from the ambient scope, so it must be called inside a scope, such as the ones
 * LangUserService opens for each call. With no scope open there is no ambient database to use.
 */
using System.Collections.Generic;
using System.Linq;
using NPoco;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Scoping;

namespace Welvemex.TranslationManager.Translator.Users
{
    internal class LangUserRepository
    {
        public IScopeAccessor _scopeAccessor;
        public ILogger _logger;

        public LangUserRepository(IScopeAccessor scopeAccessor, ILogger logger)
        {
            _scopeAccessor = scopeAccessor;
            _logger = logger;
        }

        /// <summary>
        /// This is read on each use rather than stored, so each call works with whichever scope is
        /// current at that moment.
        /// </summary>
        private IUmbracoDatabase Database => _scopeAccessor.AmbientScope.Database;

        /// <summary>
        /// Gets all lang user associations, for passed ids if passed.
        /// </summary>
        public IEnumerable<LanguageUser> GetAll(params int[] ids)
        {
            // Keys start above zero, so this filter keeps every stored row; a call with no ids,
            // such as GetAll(), returns every link, and passing ids adds a filter on those keys.
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.Id > 0);
            if (ids.Any())
                sql.Where<LanguageUser>(x => ids.Contains(x.Id));

            return Database.Fetch<LanguageUser>(sql);
        }

        public LanguageUser Get(int id)
        {
            // Returns null when no row has that key.
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.Id == id);
            return Database.Fetch<LanguageUser>(sql)
                .FirstOrDefault();
        }

        /// <summary>
        ///  user can only register once for a language
        ///  anything else would be madness :)
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="cultureName"></param>
        /// <returns></returns>
        public LanguageUser Get(int userId, string cultureName)
        {
            // Returns the first matching row, or null; the service's Create keeps this at one row
            // per user and culture by checking before it saves.
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.UserId == userId &&
                                x.CultureName == cultureName);
            return Database.Fetch<LanguageUser>(sql)
                .FirstOrDefault();
        }

        public IEnumerable<LanguageUser> GetByUserId(int userId)
        {
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.UserId == userId);
            return Database.Fetch<LanguageUser>(sql);
        }

        public IEnumerable<LanguageUser> GetByLanguage(string cultureName)
        {
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.CultureName == cultureName);
            return Database.Fetch<LanguageUser>(sql);
        }

        public LanguageUser Save(LanguageUser model)
        {
            // The NPoco transaction runs inside the caller's scope. Save inserts when the key is
            // unset and updates otherwise, and after an insert the same model is returned carrying
            // its new Id.
            using (var trans = Database.GetTransaction())
            {
                Database.Save(model);
                trans.Complete();
            }
            return model;
        }

        public void Delete(int id)
        {
            using (var trans = Database.GetTransaction())
            {
                // Deletes by primary key; an id with no row deletes nothing.
                Database.Delete<LanguageUser>(id);
                trans.Complete();
            }

        }
        private Sql<ISqlContext> GetBaseQuery()
        {
            return _scopeAccessor.AmbientScope.SqlContext.Sql().Select("*").From<LanguageUser>();
        }
    }
}
