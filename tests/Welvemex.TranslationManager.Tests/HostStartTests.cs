/*
 * Boots the host twice on one fresh copy of the site folder, with the console captured. The first
 * start must log the MigrateAddAudit migration and the second must log no "[Upgrader]" line. The
 * test then opens the SQLite file directly to check that each Translate_ table exists.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using UmbracoHost;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class HostStartTests
    {
        [Fact]
        public void FirstStartCreatesTheTablesAndASecondMigratesNothing()
        {
            var folder = SiteFolder.Copy();
            // The real console writer is kept so that the finally block can restore it for later
            // tests even when an assertion fails.
            var console = Console.Out;
            var log = new StringWriter();
            try
            {
                // Boot's ConsoleLogger output lands in this StringWriter, which is how the
                // migration lines are seen.
                Console.SetOut(log);
                Site.Boot(folder).Stop();
                Assert.Contains("MigrateAddAudit", log.ToString());

                // Clearing the buffer makes the second check see only the second start's output.
                log.GetStringBuilder().Clear();
                Site.Boot(folder).Stop();
                Assert.DoesNotContain("[Upgrader]", log.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }

            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "App_Data", "umbraco.sqlite")))
            {
                connection.Open();
                foreach (var table in new[] { "Translate_Sets", "Translate_Nodes", "Translate_Jobs", "Translate_Job_Nodes", "Translate_Properties", "Translate_Audit", "Translate_Sets_Notifications" })
                {
                    var command = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name", connection);
                    command.Parameters.AddWithValue("@name", table);
                    // SQLite's COUNT(*) comes back as a 64-bit integer, hence 1L and not 1.
                    Assert.Equal(1L, command.ExecuteScalar());
                }
            }
        }
    }
}
