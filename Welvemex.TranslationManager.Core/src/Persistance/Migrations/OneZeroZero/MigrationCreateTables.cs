/*
 * Creates and drops the five Translate_* tables for jobs, sets, properties, nodes and job-node
 * links. Up builds each table from its DTO class only when no table of that name exists yet. Down
 * deletes each table only when it is present. Both can therefore run against a partly built schema
 * without failing on a missing or duplicate table. Each reads the table list once at the start and
 * tests it case-insensitively.
 */
using System.Linq;

using Welvemex.TranslationManager.Core.Persistance.Models;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneZeroZero
{
    [Migration("0.0.1", 1, "TranslationManager")]
    public class MigrationCreateTables : MigrationBase
    {
        public MigrationCreateTables(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {            
        }

        public override void Down()
        {
            Logger.Debug<MigrationCreateTables>("Deleting Translation Tables");

            // The list is read once before any deletion, so every check below tests the schema as
            // it was when Down began.
            var existingTables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();
            if (existingTables.InvariantContains("Translate_Jobs"))
            {
                Delete.Table("Translate_Jobs");
            }

            if (existingTables.InvariantContains("Translate_Sets"))
            {
                Delete.Table("Translate_Sets");
            }

            if (existingTables.InvariantContains("Translate_Properties"))
            {
                Delete.Table("Translate_Properties");
            }

            if (existingTables.InvariantContains("Translate_Nodes"))
            {
                Delete.Table("Translate_Nodes");
            }

            if (existingTables.InvariantContains("Translate_Job_Nodes"))
            {
                Delete.Table("Translate_Job_Nodes");
            }
        }

        public override void Up()
        {
            Logger.Debug<MigrationCreateTables>("Creating Translation Tables");
            var existingTables = SqlSyntax.GetTablesInSchema(Context.Database).ToArray();

            // The table's columns come from the DTO type, so a fresh install gets whatever shape
            // the DTO defines. The later migrations in this set add columns only where they are
            // missing.
            if (existingTables.InvariantContains("Translate_Jobs") == false)
            {
                Create.Table<TranslationJobDto>();
            }

            if (existingTables.InvariantContains("Translate_Sets") == false)
            {
                Create.Table<TranslationSetDto>();
            }

            if (existingTables.InvariantContains("Translate_Properties") == false)
            {
                Create.Table<TranslationPropertyDto>();
            }

            if (existingTables.InvariantContains("Translate_Nodes") == false)
            {
                Create.Table<TranslationNodeDto>();
            }

            if (existingTables.InvariantContains("Translate_Job_Nodes") == false)
            {
                Create.Table<TranslationJobNodeDto>();
            }
        }
    }
}
