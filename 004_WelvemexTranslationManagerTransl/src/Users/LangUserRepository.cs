using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Translator.Users
{
    /// <summary>
    /// Data access for the user to language table; every query starts from SELECT * on that table.
    /// </summary>
    internal class LangUserRepository
    {
        public ISqlSyntaxProvider _sqlSyntax;
        public DatabaseContext _dbContext;
        public ILogger _logger;

        public LangUserRepository(DatabaseContext context, ILogger logger)
        {
            _dbContext = context;
            _sqlSyntax = context.SqlSyntax;
            _logger = logger;
        }

        /// <summary>
        /// Gets all lang user associations, for passed ids if passed.
        /// </summary>
        public IEnumerable<LanguageUser> GetAll(params int[] ids)
        {
            // The Id above zero filter lets further Where calls be appended to every query.
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.Id > 0, _sqlSyntax);
            // An empty id list means all rows, not none.
            if (ids.Any())
                sql.Where<LanguageUser>(x => ids.Contains(x.Id), _sqlSyntax);

            var all = _dbContext.Database.Fetch<LanguageUser>(sql);
            return all;
        }

        public LanguageUser Get(int id)
        {
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.Id == id, _sqlSyntax);
            return _dbContext.Database.Fetch<LanguageUser>(sql)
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
            // Culture names compare exactly as the database compares them; a null culture name
            // never matches here.
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.UserId == userId &&
                                x.CultureName == cultureName, _sqlSyntax);
            return _dbContext.Database.Fetch<LanguageUser>(sql)
                .FirstOrDefault();
        }

        public IEnumerable<LanguageUser> GetByUserId(int userId)
        {
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.UserId == userId, _sqlSyntax);
            return _dbContext.Database.Fetch<LanguageUser>(sql);
        }

        public IEnumerable<LanguageUser> GetByLanguage(string cultureName)
        {
            var sql = GetBaseQuery().Where<LanguageUser>(x => x.CultureName == cultureName, _sqlSyntax);
            return _dbContext.Database.Fetch<LanguageUser>(sql);
        }

        /// <summary>
        /// The Save call inserts when Id is zero and updates otherwise, filling Id after an insert.
        /// </summary>
        public LanguageUser Save(LanguageUser model)
        {
            using (var trans = _dbContext.Database.GetTransaction())
            {
                _dbContext.Database.Save(model);
                trans.Complete();
            }
            return model;
        }

        /// <summary>
        /// Deleting an id with no row does not throw.
        /// </summary>
        public void Delete(int id)
        {
            using (var trans = _dbContext.Database.GetTransaction())
            {
                _dbContext.Database.Delete<LanguageUser>(id);
                trans.Complete();
            }

        }
        private Sql GetBaseQuery()
        {
            return new Sql().Select("*").From<LanguageUser>(_sqlSyntax);
        }
    }
}
