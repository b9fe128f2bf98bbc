// Stand-in for the Umbraco 8 host's persistence (Umbraco.Core.Scoping, .Persistence, .Querying,
// .SqlSyntax, .DatabaseAnnotations): scopes holding an NPoco database on SQLite (Mono.Data.Sqlite),
// and the Sql<ISqlContext> builder forms that the add-on's repositories write, with expressions
// turned into SQL by NPoco's own expression translator.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Mono.Data.Sqlite;
using NPoco;
using NPoco.Expressions;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.Querying;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Umbraco.Core.Scoping
{
    public interface IScope : IDisposable
    {
        IUmbracoDatabase Database { get; }
        ISqlContext SqlContext { get; }
        bool Complete();
    }

    public interface IScopeAccessor
    {
        IScope AmbientScope { get; }
    }

    public interface IScopeProvider
    {
        IScope CreateScope(bool autoComplete = false);
        ISqlContext SqlContext { get; }
    }

    /// <summary>
    /// Scopes nest: the outermost one opens the connection and a transaction, which commits when
    /// every scope in it completed.
    /// </summary>
    public class ScopeProvider : IScopeProvider, IScopeAccessor
    {
        private readonly string connectionString;
        private readonly AsyncLocal<Scope> ambient = new AsyncLocal<Scope>();

        public ScopeProvider(string connectionString)
        {
            this.connectionString = connectionString;
            SqlContext = new SqlContext();
        }

        public ISqlContext SqlContext { get; }

        public Logging.ILogger Logger { get; set; }

        public IScope AmbientScope => ambient.Value;

        /// <summary>
        /// Only the auto-complete flag is taken here, while Umbraco's CreateScope also takes the
        /// isolation level, repository cache mode, event dispatcher and other options.
        /// </summary>
        public IScope CreateScope(bool autoComplete = false)
        {
            var parent = ambient.Value;
            var scope = new Scope(this, parent, autoComplete);
            ambient.Value = scope;
            return scope;
        }

        /// <summary>
        /// Each root scope opens its own SQLite connection, whereas Umbraco 8 itself runs on SQL
        /// Server or SQL Server Compact, so SQL accepted here can still fail on the real host.
        /// </summary>
        internal UmbracoDatabase OpenDatabase()
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            return new UmbracoDatabase(connection, SqlContext);
        }

        private class Scope : IScope
        {
            private readonly ScopeProvider provider;
            private readonly Scope parent;
            private readonly bool autoComplete;
            private UmbracoDatabase database;
            private bool completed;
            private bool failed;

            public Scope(ScopeProvider provider, Scope parent, bool autoComplete)
            {
                this.provider = provider;
                this.parent = parent;
                this.autoComplete = autoComplete;
            }

            public ISqlContext SqlContext => provider.SqlContext;

            public IUmbracoDatabase Database
            {
                get
                {
                    if (parent != null) return parent.Database;
                    if (database == null)
                    {
                        database = provider.OpenDatabase();
                        database.BeginTransaction();
                    }
                    return database;
                }
            }

            public bool Complete() => completed = true;

            public void Dispose()
            {
                if (autoComplete) completed = true;
                // The scope being disposed is not checked against the ambient scope here, and the
                // ambient scope is simply set back to this scope's parent; Umbraco throws when
                // scopes are disposed out of order.
                provider.ambient.Value = parent;

                if (parent != null)
                {
                    if (!completed || failed)
                    {
                        if (!parent.failed && provider.Logger != null) Logging.LoggerExtensions.Warn<ScopeProvider>(provider.Logger, "An uncompleted child scope makes its parent scope roll back");
                        parent.failed = true;
                    }
                    return;
                }

                if (database == null) return;
                if (completed && !failed)
                    database.CompleteTransaction();
                else
                    database.AbortTransaction();
                database.Connection?.Close();
                database.Dispose();
            }
        }
    }
}

namespace Umbraco.Core.Persistence
{
    public interface IUmbracoDatabase : IDatabase
    {
        ISqlContext SqlContext { get; }
    }

    public class UmbracoDatabase : Database, IUmbracoDatabase
    {
        public UmbracoDatabase(DbConnection connection, ISqlContext sqlContext)
            : base(connection, NPoco.DatabaseType.SQLite)
        {
            SqlContext = sqlContext;
        }

        public ISqlContext SqlContext { get; }
    }

    public interface ISqlContext
    {
        ISqlSyntaxProvider SqlSyntax { get; }
        Sql<ISqlContext> Sql();
        Sql<ISqlContext> Sql(string sql, params object[] args);
        IQuery<T> Query<T>();
        IPocoDataFactory PocoDataFactory { get; }
    }

    public class SqlContext : ISqlContext
    {
        // Only for the POCOs' table and column names and NPoco's expressions: no connection is used.
        private readonly Database mapping = new Database(new SqliteConnection(), DatabaseType.SQLite);

        public ISqlSyntaxProvider SqlSyntax { get; } = new SqliteSyntaxProvider();
        public IPocoDataFactory PocoDataFactory => mapping.PocoDataFactory;

        public Sql<ISqlContext> Sql() => new Sql<ISqlContext>(this);
        public Sql<ISqlContext> Sql(string sql, params object[] args) => new Sql<ISqlContext>(this, sql, args);
        public IQuery<T> Query<T>() => new Query<T>(this);

        internal string Table<T>() => SqlSyntax.GetQuotedTableName(PocoDataFactory.ForType(typeof(T)).TableInfo.TableName);

        internal string Column<T>(LambdaExpression field)
        {
            var member = (field.Body as UnaryExpression)?.Operand as MemberExpression ?? (MemberExpression)field.Body;
            var column = PocoDataFactory.ForType(typeof(T)).Columns.Values.First(c => c.MemberInfoData.Name == member.Member.Name);
            return Table<T>() + "." + SqlSyntax.GetQuotedColumnName(column.ColumnName);
        }

        /// <summary>A predicate on T as a WHERE fragment, with its arguments.</summary>
        internal Tuple<string, object[]> Where<T>(Expression<Func<T, bool>> predicate)
        {
            var expression = new DefaultSqlExpression<T>(mapping, true);
            expression.Where(predicate);
            var where = expression.Context.ToWhereStatement();
            where = where.Substring(where.IndexOf("WHERE", StringComparison.Ordinal) + 5).Trim();
            // NPoco prefixes columns with its own alias of the table; the queries here name the table.
            var alias = PocoDataFactory.ForType(typeof(T)).TableInfo.AutoAlias;
            return Tuple.Create(where.Replace("[" + alias + "].", Table<T>() + "."), expression.Context.Params);
        }
    }

    /// <summary>The builder forms used on Sql&lt;ISqlContext&gt;.</summary>
    public static class NPocoSqlExtensions
    {
        public static Sql<ISqlContext> SelectCount(this Sql<ISqlContext> sql) => sql.Select("COUNT(*)");

        public static Sql<ISqlContext> Delete(this Sql<ISqlContext> sql) => sql.Append("DELETE");

        public static Sql<ISqlContext> Select<T>(this Sql<ISqlContext> sql)
            => sql.Select(((SqlContext)sql.SqlContext).Table<T>() + ".*");

        public static Sql<ISqlContext> From<T>(this Sql<ISqlContext> sql)
            => sql.From(((SqlContext)sql.SqlContext).Table<T>());

        public static Sql<ISqlContext> Where<T>(this Sql<ISqlContext> sql, Expression<Func<T, bool>> predicate)
        {
            var where = ((SqlContext)sql.SqlContext).Where(predicate);
            return sql.Where(where.Item1, where.Item2);
        }

        public static Sql<ISqlContext> OrderBy<T>(this Sql<ISqlContext> sql, Expression<Func<T, object>> field)
            => sql.OrderBy(((SqlContext)sql.SqlContext).Column<T>(field));

        public static Sql<ISqlContext> OrderByDescending<T>(this Sql<ISqlContext> sql, Expression<Func<T, object>> field)
            => sql.OrderBy(((SqlContext)sql.SqlContext).Column<T>(field) + " DESC");

        public static Sql<ISqlContext> GroupBy<T>(this Sql<ISqlContext> sql, Expression<Func<T, object>> field)
            => sql.GroupBy(((SqlContext)sql.SqlContext).Column<T>(field));

        public static Sql<ISqlContext>.SqlJoinClause<ISqlContext> LeftJoin<T>(this Sql<ISqlContext> sql)
            => sql.LeftJoin(((SqlContext)sql.SqlContext).Table<T>());

        public static Sql<ISqlContext> On<TLeft, TRight>(this Sql<ISqlContext>.SqlJoinClause<ISqlContext> join,
            Expression<Func<TLeft, object>> left, Expression<Func<TRight, object>> right)
        {
            var context = (SqlContext)join.SqlContext;
            return join.On(context.Column<TLeft>(left) + " = " + context.Column<TRight>(right));
        }
    }
}

namespace Umbraco.Core.Persistence.Querying
{
    public interface IQuery<T>
    {
        IQuery<T> Where(Expression<Func<T, bool>> predicate);
        IEnumerable<Tuple<string, object[]>> GetWhereClauses();
    }

    public class Query<T> : IQuery<T>
    {
        private readonly SqlContext context;
        private readonly List<Tuple<string, object[]>> clauses = new List<Tuple<string, object[]>>();

        public Query(SqlContext context)
        {
            this.context = context;
        }

        public IQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            clauses.Add(context.Where(predicate));
            return this;
        }

        public IEnumerable<Tuple<string, object[]>> GetWhereClauses() => clauses;
    }
}

namespace Umbraco.Core.Persistence.SqlSyntax
{
    public interface ISqlSyntaxProvider
    {
        string GetQuotedTableName(string tableName);
        string GetQuotedColumnName(string columnName);
        IEnumerable<string> GetTablesInSchema(IDatabase db);
    }

    public class SqliteSyntaxProvider : ISqlSyntaxProvider
    {
        public string GetQuotedTableName(string tableName) => "[" + tableName + "]";

        public string GetQuotedColumnName(string columnName) => "[" + columnName + "]";

        /// <summary>
        /// Table names come from sqlite_master here, whereas Umbraco's SQL Server syntax provider
        /// reads them from INFORMATION_SCHEMA for the current schema.
        /// </summary>
        public IEnumerable<string> GetTablesInSchema(IDatabase db)
            => db.Fetch<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
    }
}

namespace Umbraco.Core.Persistence.DatabaseAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyColumnAttribute : Attribute
    {
        public bool AutoIncrement { get; set; } = true;
        public bool Clustered { get; set; } = true;
        public string Name { get; set; }
    }

    public enum NullSettings { Null, NotNull }

    [AttributeUsage(AttributeTargets.Property)]
    public class NullSettingAttribute : Attribute
    {
        public NullSettings NullSetting { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class LengthAttribute : Attribute
    {
        public LengthAttribute(int length) { Length = length; }
        public int Length { get; }
    }

    public enum SpecialDbTypes { NTEXT, NCHAR }

    [AttributeUsage(AttributeTargets.Property)]
    public class SpecialDbTypeAttribute : Attribute
    {
        public SpecialDbTypeAttribute(SpecialDbTypes databaseType) { DatabaseType = databaseType; }
        public SpecialDbTypes DatabaseType { get; }
    }

    public enum SystemMethods { NewGuid, CurrentDateTime }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConstraintAttribute : Attribute
    {
        public string Name { get; set; }
        public object Default { get; set; }
    }

    public enum IndexTypes { Clustered, NonClustered, UniqueNonClustered }

    [AttributeUsage(AttributeTargets.Property)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(IndexTypes indexType) { IndexType = indexType; }
        public IndexTypes IndexType { get; }
        public string Name { get; set; }
        public string ForColumns { get; set; }
    }
}
