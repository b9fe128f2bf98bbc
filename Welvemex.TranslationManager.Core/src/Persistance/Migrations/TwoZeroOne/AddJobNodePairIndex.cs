using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.TwoZeroOne
{
    /// <summary>
    /// Runs as the first 2.0.1 step of the TranslationManager product; Down is empty, so the index
    /// and any deleted rows are not restored on rollback.
    /// </summary>
    [Migration("2.0.1", 1, "TranslationManager")]
    public class AddJobNodePairIndex : MigrationBase
    {
        public AddJobNodePairIndex(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Down()
        {
        }

        public override void Up()
        {
            // check if the index already exists
            var exists = SqlSyntax.GetDefinedIndexes(Context.Database)
                .Select(x => x.Item2)
                .ToArray()
                .InvariantContains("IX_TranslateJobNodes_Pairs");

            // Checking first keeps the step rerunnable: creating an index that already exists
            // would fail the migration.
            if (exists == false)
            {
                // Duplicates must be gone before the unique index is created, otherwise index
                // creation fails on the existing rows.
                FixIndexes();

                Create.Index("IX_TranslateJobNodes_Pairs")
                    .OnTable("Translate_Job_Nodes")
                    .OnColumn("jobId").Ascending()
                    .OnColumn("nodeId").Ascending()
                    .WithOptions()
                    .Unique();
            }
        }

        /// <summary>
        /// Used to remove any potential duplicates before creating the unique index.
        /// Look up and remove any duplicates even base don the ID column
        /// </summary>
        /// <remarks>
        /// In some cases (although i haven't seen this) there could be a duplicate of (jobId+nodeId)
        /// </remarks>
        private void FixIndexes()
        {
            // Execute.Code queues the delegate with the other expressions, so the delete is
            // ordered before the Create.Index queued below it.
            Execute.Code(database =>
            {
                var duplicates = database.Fetch<dynamic>("SELECT jobId, nodeId FROM Translate_Job_Nodes GROUP BY jobId, nodeId HAVING COUNT(*) > 1");
                if (duplicates.Count > 0)
                {
                    foreach (var dup in duplicates)
                    {
                        // Fetches every id for the pair; with three rows sharing one jobId and
                        // nodeId, this returns three ids and two are deleted.
                        var results = database.Fetch<int>(@"SELECT id FROM Translate_Job_Nodes WHERE jobId=@jobId AND nodeId=@nodeId;",
                            new { jobId = dup.jobId, nodeId = dup.nodeId });

                        // The GROUP BY above only reports pairs with more than one row, so a
                        // single result means the rows changed between the two queries.
                        if (results.Count == 1)
                        {
                            //this should never happen since we've queried for it in the first place but we'll leave this here
                            throw new InvalidOperationException("Duplicates were detected but could not be discovered");
                        }

                        //remove the first one from the list (this means the first occurred record will not be removed)
                        results = results.Skip(1).ToList();

                        Logger.Debug<AddJobNodePairIndex>("Removing {0} duplicates from table", () => results.Count);

                        //delete the duplicates
                        foreach (var resultIds in results.InGroupsOf(2000))
                        {
                            // Deleting in groups of 2000 keeps each IN list under parameter
                            // limits; 4500 duplicates become three statements of 2000, 2000 and
                            // 500.
                            database.Execute("DELETE FROM Translate_Job_Nodes WHERE id IN (@ids)", new { ids = resultIds });
                        }
                    }
                }

                // The returned string is the SQL to run afterwards; an empty string adds no
                // further statement.
                return string.Empty;
            });
        }

    }
}
