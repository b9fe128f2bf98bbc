// Stand-in for the Umbraco 8 host's migrations (Umbraco.Core.Migrations): migration plans, the
// upgrader that runs a plan from the state kept in the umbracoKeyValue table, and MigrationBase
// with the builders that the add-on's migrations call, making real SQLite tables, columns and
// indexes from the DTOs' annotations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NPoco;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.DatabaseAnnotations;
using Umbraco.Core.Scoping;

namespace Umbraco.Core.Migrations
{
    public interface IMigrationContext
    {
        IUmbracoDatabase Database { get; }
        ILogger Logger { get; }
    }

    internal class MigrationContext : IMigrationContext
    {
        public MigrationContext(IUmbracoDatabase database, ILogger logger)
        {
            Database = database;
            Logger = logger;
        }

        public IUmbracoDatabase Database { get; }
        public ILogger Logger { get; }
    }

    public interface IMigration
    {
        void Migrate();
    }

    public interface IMigrationBuilder
    {
        IMigration Build(Type migrationType, IMigrationContext context);
    }

    /// <summary>Makes migrations through the container, so they get the services they ask for.</summary>
    public class MigrationBuilder : IMigrationBuilder
    {
        private readonly IFactory factory;

        public MigrationBuilder(IFactory factory)
        {
            this.factory = factory;
        }

        public IMigration Build(Type migrationType, IMigrationContext context)
        {
            var ctor = migrationType.GetConstructors().Single();
            var args = ctor.GetParameters()
                .Select(p => p.ParameterType == typeof(IMigrationContext) ? context : factory.GetInstance(p.ParameterType))
                .ToArray();
            return (IMigration)ctor.Invoke(args);
        }
    }

    public class MigrationPlan
    {
        private readonly List<Tuple<string, Type, string>> transitions = new List<Tuple<string, Type, string>>();
        private string lastState;

        public MigrationPlan(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public MigrationPlan From(string sourceState)
        {
            lastState = sourceState ?? string.Empty;
            return this;
        }

        public MigrationPlan To<TMigration>(string targetState) where TMigration : IMigration
        {
            // No check is made here for a state that already has a transition or for an empty
            // target; Umbraco's plan throws in both cases.
            transitions.Add(Tuple.Create(lastState, typeof(TMigration), targetState));
            lastState = targetState;
            return this;
        }

        /// <summary>The migrations to run from a state, each with the state it reaches.</summary>
        internal IEnumerable<Tuple<Type, string>> From(string state, bool _)
        {
            var current = state ?? string.Empty;
            Tuple<string, Type, string> next;
            // A stored state that the plan does not know yields no steps here; Umbraco's plan
            // throws for it.
            while ((next = transitions.FirstOrDefault(t => t.Item1 == current)) != null)
            {
                yield return Tuple.Create(next.Item2, next.Item3);
                current = next.Item3;
            }
        }
    }

    /// <summary>Runs a plan from the state stored for it, storing each state reached.</summary>
    public class Upgrader
    {
        private const string StateTable = "umbracoKeyValue";

        public Upgrader(MigrationPlan plan)
        {
            Plan = plan;
        }

        public MigrationPlan Plan { get; }

        public void Execute(IScopeProvider scopeProvider, IMigrationBuilder migrationBuilder, ILogger logger)
        {
            var key = "Umbraco.Core.Upgrader.State+" + Plan.Name;
            using (var scope = scopeProvider.CreateScope())
            {
                var database = scope.Database;
                // Here the table is created when it is missing, and each state is stored as soon
                // as it is reached; Umbraco's upgrader writes only the final state, through its
                // key value service.
                database.Execute("CREATE TABLE IF NOT EXISTS " + StateTable + " ([key] NVARCHAR(256) PRIMARY KEY, [value] NVARCHAR(255), [updated] DATETIME)");
                var state = database.ExecuteScalar<string>("SELECT [value] FROM " + StateTable + " WHERE [key] = @0", key);

                var context = new MigrationContext(database, logger);
                foreach (var step in Plan.From(state, true).ToList())
                {
                    logger.Info<Upgrader>("Migration {plan}: {migration} to state {state}", Plan.Name, step.Item1.Name, step.Item2);
                    migrationBuilder.Build(step.Item1, context).Migrate();
                    database.Execute("INSERT OR REPLACE INTO " + StateTable + " ([key], [value], [updated]) VALUES (@0, @1, @2)", key, step.Item2, DateTime.Now);
                }

                scope.Complete();
            }
        }
    }

    public abstract class MigrationBase : IMigration
    {
        protected MigrationBase(IMigrationContext context)
        {
            Context = context;
        }

        public IMigrationContext Context { get; }
        protected IUmbracoDatabase Database => Context.Database;
        protected ILogger Logger => Context.Logger;

        public abstract void Migrate();

        /// <summary>
        /// Here a new builder can be started before the last one has run; Umbraco's migration
        /// throws when a new expression begins before the previous one has run with Do.
        /// </summary>
        protected CreateBuilder Create => new CreateBuilder(Database);
        protected AlterBuilder Alter => new AlterBuilder(Database);
        protected DeleteBuilder Delete => new DeleteBuilder(Database);
        protected ExecuteBuilder Execute => new ExecuteBuilder(Database);

        protected bool TableExists(string tableName)
            => Database.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @0 COLLATE NOCASE", tableName) > 0;

        protected bool ColumnExists(string tableName, string columnName)
            => ColumnType(tableName, columnName) != null;

        /// <summary>The declared type of a column, in lower case; null when there is no such column.</summary>
        protected string ColumnType(string tableName, string columnName)
            => Database.Fetch<TableColumn>("SELECT name, type FROM pragma_table_info(@0)", tableName)
                .FirstOrDefault(c => c.Name.InvariantEquals(columnName))?.Type?.ToLowerInvariant();

        protected bool IndexExists(string indexName)
            => Database.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name = @0 COLLATE NOCASE", indexName) > 0;

        /// <summary>Puts the column under another name, where the DTO expects it.</summary>
        protected void ReplaceColumn<T>(string tableName, string currentName, string newName)
        {
            // T is ignored here, so the column keeps its old type; Umbraco also alters the renamed
            // column to match the DTO's definition.
            Database.Execute("ALTER TABLE [" + tableName + "] RENAME COLUMN [" + currentName + "] TO [" + newName + "]");
        }

        private class TableColumn
        {
            [Column("name")] public string Name { get; set; }
            [Column("type")] public string Type { get; set; }
        }
    }

    public class ExecuteBuilder
    {
        private readonly IDatabase database;
        private string sql;

        internal ExecuteBuilder(IDatabase database) { this.database = database; }

        public ExecuteBuilder Sql(string sqlStatement)
        {
            sql = sqlStatement;
            return this;
        }

        public void Do() => database.Execute(sql);
    }

    public class CreateBuilder
    {
        private readonly IDatabase database;

        internal CreateBuilder(IDatabase database) { this.database = database; }

        public TableBuilder Table<TDto>() => new TableBuilder(database, typeof(TDto));

        public ColumnBuilder Column(string columnName) => new ColumnBuilder(database, columnName);
    }

    public class AlterBuilder
    {
        private readonly IDatabase database;

        internal AlterBuilder(IDatabase database) { this.database = database; }

        public AlterTableBuilder Table(string tableName) => new AlterTableBuilder(database, tableName);
    }

    public class AlterTableBuilder
    {
        private readonly IDatabase database;
        private readonly string tableName;

        internal AlterTableBuilder(IDatabase database, string tableName)
        {
            this.database = database;
            this.tableName = tableName;
        }

        public ColumnBuilder AddColumn(string columnName) => new ColumnBuilder(database, columnName).OnTable(tableName);
    }

    public class DeleteBuilder
    {
        private readonly IDatabase database;

        internal DeleteBuilder(IDatabase database) { this.database = database; }

        public ColumnBuilder Column(string columnName) => new ColumnBuilder(database, columnName, delete: true);

        public ExecuteBuilder Table(string tableName) => new ExecuteBuilder(database).Sql("DROP TABLE [" + tableName + "]");
    }

    /// <summary>Adds a column to a table, or with delete drops it.</summary>
    public class ColumnBuilder
    {
        private readonly IDatabase database;
        private readonly string columnName;
        private readonly bool delete;
        private string tableName;
        private string type = "NVARCHAR(255)";
        private bool nullable;

        internal ColumnBuilder(IDatabase database, string columnName, bool delete = false)
        {
            this.database = database;
            this.columnName = columnName;
            this.delete = delete;
        }

        public ColumnBuilder OnTable(string name) { tableName = name; return this; }
        public ColumnBuilder FromTable(string name) { tableName = name; return this; }
        public ColumnBuilder AsString(int size = 255) { type = "NVARCHAR(" + size + ")"; return this; }
        public ColumnBuilder AsBoolean() { type = "BIT"; return this; }
        public ColumnBuilder AsInt32() { type = "INTEGER"; return this; }
        public ColumnBuilder Nullable() { nullable = true; return this; }

        public void Do()
        {
            // Here a column that is not nullable gets an empty-text default, even when it is
            // INTEGER or BIT; Umbraco adds no default unless one is asked for.
            if (delete)
                database.Execute("ALTER TABLE [" + tableName + "] DROP COLUMN [" + columnName + "]");
            else
                database.Execute("ALTER TABLE [" + tableName + "] ADD COLUMN [" + columnName + "] " + type + (nullable ? " NULL" : " NOT NULL DEFAULT ''"));
        }
    }

    /// <summary>Creates a DTO's table, columns and indexes from its annotations.</summary>
    public class TableBuilder
    {
        private readonly IDatabase database;
        private readonly Type dtoType;

        internal TableBuilder(IDatabase database, Type dtoType)
        {
            this.database = database;
            this.dtoType = dtoType;
        }

        public void Do()
        {
            // Foreign key annotations are not read here, though Umbraco's table creation makes
            // foreign keys from them.
            var table = dtoType.GetCustomAttribute<TableNameAttribute>().Value;
            var columns = new List<string>();
            var indexes = new List<string>();

            foreach (var property in dtoType.GetProperties())
            {
                var column = property.GetCustomAttribute<ColumnAttribute>();
                if (column == null) continue;
                var name = column.Name ?? property.Name;

                var definition = "[" + name + "] " + ColumnType(property);
                var key = property.GetCustomAttribute<PrimaryKeyColumnAttribute>();
                if (key != null)
                {
                    definition += key.AutoIncrement ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY";
                }
                else
                {
                    var nullSetting = property.GetCustomAttribute<NullSettingAttribute>();
                    definition += nullSetting != null && nullSetting.NullSetting == NullSettings.Null ? " NULL" : " NOT NULL";
                    var constraint = property.GetCustomAttribute<ConstraintAttribute>();
                    // Only CurrentDateTime gives a default here, so NewGuid and the other system
                    // methods give none; Umbraco writes a database function for each of them.
                    if (constraint?.Default is SystemMethods method)
                        definition += method == SystemMethods.CurrentDateTime ? " DEFAULT CURRENT_TIMESTAMP" : string.Empty;
                    else if (constraint?.Default != null)
                        definition += " DEFAULT '" + constraint.Default + "'";
                }
                columns.Add(definition);

                var index = property.GetCustomAttribute<IndexAttribute>();
                if (index != null)
                {
                    var indexColumns = string.Join(",", (index.ForColumns ?? name).Split(',').Select(c => "[" + c.Trim() + "]"));
                    indexes.Add("CREATE " + (index.IndexType == IndexTypes.UniqueNonClustered ? "UNIQUE " : string.Empty)
                        + "INDEX [" + (index.Name ?? "IX_" + table + "_" + name) + "] ON [" + table + "] (" + indexColumns + ")");
                }
            }

            database.Execute("CREATE TABLE [" + table + "] (" + string.Join(", ", columns) + ")");
            foreach (var index in indexes)
                database.Execute(index);
        }

        private static string ColumnType(PropertyInfo property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(int) || type.IsEnum) return "INTEGER";
            if (type == typeof(long)) return "BIGINT";
            if (type == typeof(bool)) return "BIT";
            if (type == typeof(Guid)) return "UNIQUEIDENTIFIER";
            if (type == typeof(DateTime)) return "DATETIME";
            if (type == typeof(decimal)) return "DECIMAL";
            if (type == typeof(double)) return "FLOAT";
            if (property.GetCustomAttribute<SpecialDbTypeAttribute>() != null) return "NTEXT";
            var length = property.GetCustomAttribute<LengthAttribute>();
            return "NVARCHAR(" + (length?.Length ?? 255) + ")";
        }
    }
}
