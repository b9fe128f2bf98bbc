/*
 * Provides shared get, save, delete, count and paging operations over one table, converting rows
 * into models through the ConvertToModel and ConvertToDto pair each subclass supplies. Every call
 * goes through the ambient Umbraco scope's database, so callers must open a scope first or
 * AmbientScope throws. Id lists are de-duplicated, and lists longer than 2000 are split into
 * groups so no single IN list grows past that size. Writes run inside a transaction that is
 * completed only after the statement succeeds.
 */
using Welvemex.TranslationManager.Core.Models;
using NPoco;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;

using Umbraco.Core.Models;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.Querying;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core.Scoping;
using Welvemex.TranslationManager.Core.Persistance.Models;
using Umbraco.Web;
using System.Web;

namespace Welvemex.TranslationManager.Core.Persistance.Repositories
{
    /// <summary>
    /// The constructor's table name must be the table TDTOModel maps to, because the raw SQL
    /// prefixes columns with that name while From uses the DTO's own table.
    /// </summary>
    public abstract class TranslationRepositoryBase<TDTOModel, TModel> : ITranslationRepository<TModel>
        where TDTOModel : TranslationEntityDto
        where TModel : TranslationEntity
    {
        private const int maxParams = 2000;

        protected string tableName;
        protected readonly ILogger logger;
        protected readonly IScopeAccessor scopeAccessor;

        public abstract TModel ConvertToModel(TDTOModel dto);
        public abstract TDTOModel ConvertToDto(TModel model);

        protected TranslationRepositoryBase(IScopeAccessor scopeAccessor, ILogger logger, string tableName)
        {
            this.scopeAccessor = scopeAccessor;
            this.logger = logger;
            this.tableName = tableName;
        }



        /// <summary>
        /// Resolved on each access rather than cached, so one repository instance can serve
        /// successive scopes; with no ambient scope the call fails at once.
        /// </summary>
        protected IScope AmbientScope
        {
            get
            {
                IScope s = scopeAccessor.AmbientScope;
                if (s == null)
                {
                    throw new InvalidOperationException("Cannot run repository without an Ambient scope");
                }
                return s;
            }
        }

        protected IUmbracoDatabase Database => AmbientScope.Database;

        protected ISqlContext SqlContext => AmbientScope.SqlContext;

        protected Sql<ISqlContext> Sql() => SqlContext.Sql();

        protected ISqlSyntaxProvider SqlSyntax => SqlContext.SqlSyntax;

        protected IQuery<T> Query<T>() => SqlContext.Query<T>();

        /// <summary>
        /// Returns either all of the table's columns or COUNT(*); callers append WHERE and ORDER BY
        /// clauses to the builder it returns.
        /// </summary>
        protected virtual Sql<ISqlContext> GetBaseQuery(bool isCount)
        {
            if (!isCount)
                return Sql().Select(this.tableName + ".*").From<TDTOModel>();
            return Sql().SelectCount().From<TDTOModel>();
        }
        protected virtual string GetBaseWhereClause()
        {
            return this.tableName + ".Id = @Id";
        }

        public virtual TModel Get(int id)
        {
            var sql = GetBaseQuery(false)
                .Where(GetBaseWhereClause(), new { Id = id });

            // FirstOrDefault gives null when no row matches, and Get passes that null on rather
            // than throwing.
            var dto = Database.FirstOrDefault<TDTOModel>(sql);
            if (dto == null)
                return null;

            return ConvertToModel(dto);
        }

        /// <summary>
        /// With no ids, every row is returned. Otherwise duplicates are dropped, and, for example,
        /// 4500 ids run as three queries of 2000, 2000 and 500 whose results are concatenated.
        /// </summary>
        public virtual IEnumerable<TModel> GetAll(params int[] ids)
        {
            if (ids.Length == 0)
                return DoGetAll();

            ids = ids.Distinct().ToArray();
            if (ids.Length <= maxParams)
                return DoGetAll(ids);

            var models = new List<TModel>();
            foreach (var group in ids.InGroupsOf(maxParams))
            {
                models.AddRange(DoGetAll(group.ToArray()));
            }
            return models;
        }

        /// <summary>
        /// NPoco's Page runs the count and page queries for a 1-based page number; totals are
        /// copied across, and rows are converted as Items is enumerated.
        /// </summary>
        protected PagedResult<TModel> GetPaged(int page, int pageSize, Sql<ISqlContext> sql)
        {
            var pagingResult = Database.Page<TDTOModel>(page, pageSize, sql);

            return new PagedResult<TModel>(pagingResult.TotalItems, pagingResult.CurrentPage, pagingResult.ItemsPerPage)
            {
                Items = pagingResult.Items.Select(x => ConvertToModel(x))
            };
        }

        /// <summary>
        /// Each clause from the filter is appended with its parameters, and successive Where calls
        /// are joined with AND; a null filter pages the whole table.
        /// </summary>
        protected PagedResult<TModel> GetPaged(int page, int pageSize, IQuery<TDTOModel> filter)
        {
            var sql = GetBaseQuery(false);

            if (filter != null)
            {
                foreach (var clause in filter.GetWhereClauses())
                {
                    sql.Where(clause.Item1, clause.Item2);
                }
            }

            return this.GetPaged(page, pageSize, sql);
        }

        /// <summary>
        /// Pages the rows restricted to the given ids, ordered by id; an empty id list pages the
        /// whole table.
        /// </summary>
        public PagedResult<TModel> GetAllPaged(int page, int pageSize, params int[] ids)
        {
            // Sorted, so the first 2,000 ids are the first pages and later pages follow on.
            ids = ids.Distinct().OrderBy(x => x).ToArray();

            // this needs to be divided and paged
            if (ids.Length > maxParams && page * pageSize > maxParams)
            {
                // Only pages that lie wholly within the first 2000 sorted ids use SQL paging. For
                // example, with 5000 ids and pageSize 100, page 20 ends at item 2000 and stays in
                // SQL, while page 21 ends at 2100 and is served from memory.
                return GetPagedPastLimit(page, pageSize, ids);
            }

            var sql = GetBaseQuery(false);

            // Only the first 2000 sorted ids are sent; the branch above guarantees the requested
            // page lies within them.
            if (ids.Length != 0)
                sql.Where($"{tableName}.id in (@Ids)", new { Ids = ids.Take(maxParams) });

            sql.OrderBy($"{tableName}.id");

            var pagingResult = Database.Page<TDTOModel>(page, pageSize, sql);

            // The database totals cover only the first 2000 ids, so they are replaced with the
            // full list size: 5000 ids at pageSize 100 report 5000 items over 50 pages.
            if (ids.Length > maxParams)
            {
                pagingResult.TotalItems = ids.Length;
                pagingResult.TotalPages = (long)Math.Ceiling((decimal)ids.Length / pageSize);

            }

            return new PagedResult<TModel>(pagingResult.TotalItems, pagingResult.CurrentPage, pagingResult.ItemsPerPage)
            {
                Items = pagingResult.Items.Select(x => ConvertToModel(x))
            };
        }

        /// <summary>
        /// Loads every matching row through GetAll, sorts the rows by id and copies out one page.
        /// With 2500 rows and pageSize 100, page 21 copies items 2000 to 2099, while page 30 starts
        /// at min(2900, 2500) = 2500 and returns an empty page. The total is the number of rows
        /// found, not the number of ids asked for.
        /// </summary>
        private PagedResult<TModel> GetPagedPastLimit(int page, int pageSize, params int[] ids)
        {
            var all = GetAll(ids).OrderBy(x => x.Id).ToArray();
            var pagedIndex = Math.Min((page - 1) * pageSize, all.Length);
            var length = Math.Min(pageSize, all.Length - pagedIndex);
            var paged = new TModel[length];
            Array.Copy(all, pagedIndex, paged, 0, length);

            return new PagedResult<TModel>(all.Length, page, pageSize)
            {
                Items = paged
            };
        }

        /// <summary>
        /// With no ids, it selects every row with Id &gt; 0. The query runs at Fetch, but
        /// ConvertToModel runs only as the caller enumerates the result.
        /// </summary>
        private IEnumerable<TModel> DoGetAll(params int[] ids)
        {
            ids = ids.Distinct().ToArray();

            var sql = GetBaseQuery(false);
            if (ids.Length != 0)
            {
                sql.Where(tableName + ".Id in (@Ids)", new { Ids = ids });

                return Database.Fetch<TDTOModel>(sql).Select(x => ConvertToModel(x));
            }
            else
            {
                sql.Where(tableName + ".Id > 0");
                return Database.Fetch<TDTOModel>(sql).Select(x => ConvertToModel(x));
            }
        }

        /// <summary>
        /// NPoco's Save inserts or updates the dto. The returned model is rebuilt from that dto, so
        /// it carries any id the insert assigned.
        /// </summary>
        public virtual TModel Save(TModel item)
        {
            var dto = ConvertToDto(item);

            // Complete commits the transaction; leaving the using block without it, as when Save
            // throws, rolls the transaction back.
            using (var trans = Database.GetTransaction())
            {
                Database.Save(dto);
                trans.Complete();
            }

            return ConvertToModel(dto);
        }

        public virtual void Delete(TModel item)
        {
            var dto = ConvertToDto(item);

            using (var trans = Database.GetTransaction())
            {
                Database.Delete(dto);
                trans.Complete();
            }
        }

        /// <summary>
        /// A single int argument binds to this overload rather than the params one, deleting by
        /// primary key.
        /// </summary>
        public virtual void Delete(int id)
        {
            using (var trans = Database.GetTransaction())
            {
                Database.Delete<TDTOModel>(id);
                trans.Complete();
            }
        }

        public virtual void Delete(params int[] ids)
        {
            // An empty list returns before any SQL runs, so no empty IN list is ever built.
            if (ids.Length == 0) return;
            ids = ids.Distinct().ToArray();

            // The id list is split into groups, as GetAll does, to stay under the parameter limit.
            string sql = "DELETE FROM " + tableName + " WHERE " + tableName + ".Id in (@Ids)";

            // One transaction spans all the groups, so a failure in any group rolls back every
            // earlier delete.
            using (var trans = Database.GetTransaction())
            {
                foreach (var group in ids.InGroupsOf(maxParams))
                {
                    Database.Execute(sql, new { Ids = group.ToArray() });
                }
                trans.Complete();
            }
        }

        public virtual int Count()
        {
            var sql = GetBaseQuery(true);
            return Database.ExecuteScalar<int>(sql);
        }
    }
}
