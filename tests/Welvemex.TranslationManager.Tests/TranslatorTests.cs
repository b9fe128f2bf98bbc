/*
 * Checks the translator side: which cultures a user sees in the tree, which jobs and nodes they
 * may change, and how macros look while translating. It also checks the migration that creates the
 * translator users table. Calls for 'translator' go through TestHost's user header; calls without
 * a user see every culture.
 */
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class TranslatorTests
    {
        private const string Users = "translator/TranslatorLangUserApi/";

        /// <summary>
        /// Ids of the top-level tree nodes for the given user, sorted for comparison.
        /// </summary>
        private static string[] Visible(TestHost host, string user)
            => host.Get("translator/TranslatorTree/GetNodes?id=-1", user: user).Select(n => (string)n["Id"]).OrderBy(x => x).ToArray();

        [Fact]
        public void AnAssignedTranslatorGetsTheJobOfTheirCultureEditsItAndReturnsIt()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var job = JobTests.CreateJob(host)["result"];
                // Assigning user 2 to fr-FR is what lets 'translator' list the fr-FR job in the
                // calls below.
                Assert.True((bool)host.Post(Users + "SaveUsers?id=fr-FR", new[] { new { UserId = 2 } }));

                var list = host.Get(JobTests.Translator + "GetTranslations?id=fr-FR&page=1", user: "translator");
                Assert.Equal((int)job["Id"], (int)list["Items"].Single()["Id"]);
                // Refusals come back as error bodies whose ExceptionType holds UnauthorizedAccess:
                // listing de-DE, assigning users, and editing a German node.
                Assert.Contains("UnauthorizedAccess", (string)host.Get(JobTests.Translator + "GetTranslations?id=de-DE&page=1", user: "translator")["ExceptionType"]);
                Assert.Contains("UnauthorizedAccess", (string)host.Post(Users + "SaveUsers?id=de-DE", new[] { new { UserId = 2 } }, user: "translator")["ExceptionType"]);
                var german = (int)host.Get("TranslationManager/TranslationNodeApi/GetAllByCultureAndStatus?id=de-DE&status=0")[0]["Id"];
                var groups = host.Get("TranslationManager/TranslationNodeApi/GetNode?id=" + german)["Groups"];
                Assert.Contains("UnauthorizedAccess", (string)host.Post(JobTests.Translator + "UpdateProperties?id=" + german, groups, user: "translator")["ExceptionType"]);

                foreach (var node in job["Nodes"])
                    JobTests.Translate(host, (int)node["Id"], "translator");
                // Each node translated by 'translator' reaches status Translated.
                Assert.Equal("Translated", (string)host.Get("TranslationManager/TranslationNodeApi/GetNode?id=" + job["Nodes"][0]["Id"])["Status"]);

                Assert.True((bool)host.Post(JobTests.Translator + "SubmitJob?id=" + job["Id"], user: "translator"));
                // After the translator submits it, the job has status Received.
                Assert.Equal("Received", (string)host.Get(JobTests.Jobs + "Get?id=" + job["Id"])["Status"]);
            }
        }

        [Fact]
        public void AdminsSeeEveryCultureAssignedUsersTheirsAndOthersTheCulturesNobodyHas()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                // With nobody assigned, 'translator' sees both cultures.
                Assert.Equal(new[] { "de-DE", "fr-FR" }, Visible(host, "translator"));
                host.Post(Users + "SaveUsers?id=de-DE", new[] { new { UserId = -1 } });
                // Assigning user -1 to de-DE hides de-DE from 'translator'.
                Assert.Equal(new[] { "fr-FR" }, Visible(host, "translator"));
                host.Post(Users + "SaveUsers?id=fr-FR", new[] { new { UserId = 2 } });
                Assert.Equal(new[] { "fr-FR" }, Visible(host, "translator"));
                // fr-FR stays visible to its assigned user. A call with no user still sees both
                // cultures, and GetAll lists the two assignments.
                Assert.Equal(new[] { "de-DE", "fr-FR" }, Visible(host, null));
                Assert.Equal(2, host.Get(Users + "GetAll").Count());
            }
        }

        [Fact]
        public void MacrosAreShownAsAnInformationListAndPutBackOnSave()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var job = JobTests.CreateJob(host)["result"];
                var about = (int)job["Nodes"].Single(n => (int)n["MasterNodeId"] == 1101)["Id"];

                var node = host.Get(JobTests.Translator + "GetNode?id=" + about);
                var html = node["Groups"][0]["Properties"].Single(p => (string)p["Alias"] == "bodyText")["Target"]["InnerValues"]["html"];
                // In the translator view, the macro in bodyText is wrapped in a non-editable
                // umb-macro-holder element.
                Assert.Contains("class=\"umb-macro-holder mceNonEditable\"", (string)html["Value"]);

                host.Post(JobTests.Translator + "UpdateProperties?id=" + about, node["Groups"]);
                var saved = host.Get("TranslationManager/TranslationNodeApi/GetNode?id=" + about);
                var value = (string)saved["Groups"][0]["Properties"].Single(p => (string)p["Alias"] == "bodyText")["Target"]["InnerValues"]["html"]["Value"];
                // Saving the groups unchanged turns the holder back into an umbraco_macro tag with
                // its parameters.
                Assert.Contains("<umbraco_macro macroAlias=\"contactForm\" to=\"info@example.com\">", value);
                Assert.DoesNotContain("umb-macro-holder", value);
            }
        }

        [Fact]
        public void TheTranslatorUsersTableIsMadeOnceAndAgainAfterItFailed()
        {
            using (var host = new TestHost())
            {
                Assert.Contains("Migration Translator: MigrationCreateLangUserTable", host.Log.ToString());
                host.Restart();
                // Only the log after the last "Composing" belongs to the restart, and it must hold
                // no translator migration.
                Assert.DoesNotContain("Migration Translator", host.Log.ToString().Substring(host.Log.ToString().LastIndexOf("Composing")));
            }

            // A view in the table's place makes the creation fail: the next start tries again.
            var folder = SiteFolder.Copy();
            // The view is created in the copied folder's database before the host first starts on
            // it.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "App_Data", "umbraco.sqlite")))
            {
                connection.Open();
                new SqliteCommand("CREATE VIEW Translator_Users AS SELECT 1 AS id", connection).ExecuteNonQuery();
            }
            using (var host = new TestHost(folder))
            {
                Assert.Contains("Error running migration", host.Log.ToString());
                host.Restart();
                // After the logged error, the next start runs the translator migration again.
                Assert.Contains("Migration Translator", host.Log.ToString().Substring(host.Log.ToString().LastIndexOf("Composing")));
            }
        }
    }
}
