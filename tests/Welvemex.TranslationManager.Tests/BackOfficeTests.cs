/*
 * Drives the host's back office calls on a site with a translation set. The tests cover the
 * TranslationManager trees and menus, the status call, the content dashboard, content apps, and
 * group permissions, each seen by the default user and by "translator". They also run the health
 * checks before and after the database is changed directly, then run the checks' own actions until
 * nothing is reported. Each test boots its own host from PendingContentTests.HostWithSet and
 * disposes of it at the end.
 */
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class BackOfficeTests
    {
        private const string Trees = "TranslationManager/";
        private const string HealthChecks = "UmbracoApi/HealthCheck/";
        /// <summary>
        /// The health checks are queried with this id. HealthCheckController.GetStatus looks it up
        /// with Single, so exactly one registered check must carry it.
        /// </summary>
        private const string Checks = "9250aaa0-b6e6-4891-914e-e2ba7767ecce";

        /// <summary>
        /// Reads the "Id" of each node in the JSON array that the path returns, keeping the array's
        /// order so that Assert.Equal can compare sequences.
        /// </summary>
        private static string[] Ids(TestHost host, string path) => host.Get(path).Select(n => (string)n["Id"]).ToArray();

        [Fact]
        public void TreesListTheSetCulturesSetsAndProvidersWithTheirMenus()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                // The root of the pending tree lists the set's target cultures in this exact
                // order, because array equality is ordered.
                Assert.Equal(new[] { "fr-FR", "de-DE" }, Ids(host, Trees + "TranslatePendingTree/GetNodes?id=-1"));
                Assert.Equal("translation/submitted/list/fr-FR", (string)host.Get(Trees + "TranslateSubmittedTree/GetNodes?id=-1")[0]["RoutePath"]);
                Assert.Equal("refreshNode", (string)host.Get(Trees + "TranslateArchiveTree/GetMenu?id=-1")["Items"].Single()["Alias"]);

                Assert.Equal(new[] { "1" }, Ids(host, Trees + "TranslateSettingsTree/GetNodes?id=100"));
                // This is JobTests.TranslatorKey in lower case, so the settings tree lists the
                // translator provider under node 200.
                Assert.Contains("c2e08d64-7bac-4294-b071-924b4ea3a77b", Ids(host, Trees + "TranslateSettingsTree/GetNodes?id=200"));
                Assert.Equal("create", (string)host.Get(Trees + "TranslateSettingsTree/GetMenu?id=100")["Items"][0]["Alias"]);
            }
        }

        [Fact]
        public void StatusDashboardAndContentAppFollowTheSetAndTheUsersPermissions()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                // CreateJob leaves pending nodes for 1100 and 1101 and a fr-FR job. The status of
                // 1100 then shows fr-FR in progress while its job is Submitted.
                JobTests.CreateJob(host);
                var status = host.Get(Trees + "TranslationStatusApi/GetStatus?id=1100");
                Assert.Equal("InProgress", (string)status.Single(s => (string)s["CultureName"] == "fr-FR")["Status"]);
                Assert.Equal("Submitted", (string)status.Single(s => (string)s["CultureName"] == "fr-FR")["JobStatus"]);

                // DashboardController returns whatever the SendingDashboardSlimModel handlers
                // leave, so removing the dashboard for "translator" happens in those handlers.
                Assert.Equal("translationPicker", (string)host.Get("UmbracoApi/Dashboard/GetDashboard?section=content").Single()["Alias"]);
                Assert.Empty(host.Get("UmbracoApi/Dashboard/GetDashboard?section=content", user: "translator"));

                Assert.Equal("tmContent", (string)host.Get("UmbracoApi/Content/GetById?id=1101")["Apps"].Single()["Alias"]);
                Assert.Empty(host.Get("UmbracoApi/Content/GetById?id=1101", user: "translator")["Apps"]);
                // Page 1300 gets no content app even for the default user, unlike page 1101.
                Assert.Empty(host.Get("UmbracoApi/Content/GetById?id=1300")["Apps"]);

                var permissions = host.Get("UmbracoApi/UserGroups/GetPermissions")["translation"].Select(p => (string)p["Letter"]);
                // Letters come from each action's char Letter turned into a string, in the order
                // of the "translation" group.
                Assert.Equal(new[] { "Ť", "5" }, permissions);
            }
        }

        [Fact]
        public void HealthChecksFindAnOrphanAndAnUnsentJobAndTheirActionsClearThem()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                JobTests.CreateJob(host);
                // Straight after a job is created, every status the checks report has ResultType
                // 0.
                Assert.All(host.Get(HealthChecks + "GetStatus?id=" + Checks), s => Assert.Equal(0, (int)s["ResultType"]));

                using (var connection = new SqliteConnection("Data Source=" + Path.Combine(host.Folder, "App_Data", "umbraco.sqlite")))
                {
                    connection.Open();
                    // The fixture's four pending nodes (1100 and 1101, for both targets) include
                    // two that the fr-FR job never took. This step gives those two status 1 and
                    // sets every job to status 0, which the checks then report as two orphans and
                    // one unsent job.
                    new SqliteCommand("UPDATE Translate_Nodes SET status = 1 WHERE id NOT IN (SELECT nodeId FROM Translate_Job_Nodes); UPDATE Translate_Jobs SET status = 0", connection).ExecuteNonQuery();
                }

                var found = host.Get(HealthChecks + "GetStatus?id=" + Checks).Where(s => (int)s["ResultType"] == 1).ToList();
                // The messages are compared in order, so the orphan check must report before the
                // unsent-job check.
                Assert.Equal(new[] { "Orphaned translation nodes", "Unsent jobs" }, found.Select(s => (string)s["Message"]));
                Assert.Equal("2 sent nodes belong to no job", (string)found[0]["Description"]);

                // Removing the unsent job leaves its own nodes and history behind, which the next
                // status reports in turn.
                for (var round = 0; round < 3 && found.Any(); round++)
                {
                    foreach (var action in found.SelectMany(s => s["Actions"]))
                        host.Post(HealthChecks + "ExecuteAction", action);
                    found = host.Get(HealthChecks + "GetStatus?id=" + Checks).Where(s => (int)s["ResultType"] == 1).ToList();
                }
                Assert.Empty(found);
            }
        }
    }
}
