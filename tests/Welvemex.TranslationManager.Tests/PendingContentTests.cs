/*
 * Exercises the node API that turns master pages into pending translation nodes, one per page and
 * target culture. Other test classes also use HostWithSet and CreateNodes. HostWithSet starts a
 * host with the main set saved. CreateNodes asks for nodes of set 1 on both targets with status
 * Open. Pending lists the fr-FR and de-DE nodes of status 0 as sorted "masterId culture" strings,
 * so tests can compare them with a literal array.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class PendingContentTests
    {
        private const string Api = "TranslationManager/TranslationNodeApi/";
        private const string Content = "UmbracoApi/Content/";

        /// <summary>
        /// Targets for CreateNodes: fr-FR on site 1200, and de-DE on the master root 1100 itself.
        /// </summary>
        public static readonly object BothTargets = new[] { new { SiteId = 1200, CultureName = "fr-FR" }, new { SiteId = 1100, CultureName = "de-DE" } };

        /// <summary>
        /// The set saved on a fresh host is the one that CreateNodes and other tests reach as set
        /// id 1.
        /// </summary>
        public static TestHost HostWithSet()
        {
            var host = new TestHost();
            host.Post("TranslationManager/TranslationSetApi/SaveSettings?id=0", TranslationSetTests.MainSet);
            return host;
        }

        public static JToken CreateNodes(TestHost host, params int[] ids)
            => host.Post(Api + "CreateNodes", new { Ids = ids, Options = new { SetId = 1, Sites = BothTargets, DefaultStatus = "Open" } });

        /// <summary>
        /// Both cultures are merged and sorted, so the order the API returns in does not matter.
        /// </summary>
        private static string[] Pending(TestHost host)
            => host.Get(Api + "GetAllByCultureAndStatus?id=fr-FR&status=0").Concat(host.Get(Api + "GetAllByCultureAndStatus?id=de-DE&status=0"))
                .Select(n => n["MasterNodeId"] + " " + n["Culture"]["Name"]).OrderBy(x => x).ToArray();

        [Fact]
        public void NodesAreMadeForEachPageAndTargetListedEditedAndRemoved()
        {
            using (var host = HostWithSet())
            {
                var nodes = CreateNodes(host, 1100, 1101)["result"];
                // Two pages times two targets gives four nodes.
                Assert.Equal(4, nodes.Count());

                var german = nodes.First(n => (int)n["MasterNodeId"] == 1100 && (string)n["Culture"]["Name"] == "de-DE");
                var title = german["Groups"][0]["Properties"].Single();
                Assert.Equal("Welcome", (string)title["Source"]["Value"]);

                var french = host.Get(Api + "GetNode?id=" + nodes.First(n => (int)n["MasterNodeId"] == 1100 && (string)n["Culture"]["Name"] == "fr-FR")["Id"]);
                var features = french["Groups"][0]["Properties"].Single(p => (string)p["Alias"] == "features");
                // Nested values are reached through InnerValues, keyed by item and then by
                // property alias, here the heading of feature_2.
                Assert.Equal("Safe", (string)features["Source"]["InnerValues"]["feature_2"]["InnerValues"]["heading"]["Value"]);

                title["Target"]["Value"] = "Willkommen";
                // SaveProperty takes the edited property whole; reading the node back shows that
                // the target value was stored.
                Assert.True((bool)host.Post(Api + "SaveProperty?id=" + german["Id"], title));
                Assert.Equal("Willkommen", (string)host.Get(Api + "GetNode?id=" + german["Id"])["Groups"][0]["Properties"][0]["Target"]["Value"]);

                Assert.Equal(4, (int)host.Get(Api + "GetSummaryCount?status=Open"));
                host.Delete(Api + "Remove?id=" + german["Id"]);
                // After the German 1100 node is removed, three are left. RemoveOpenByCulture
                // deletes the two French ones and returns 2, which leaves only "1101 de-DE".
                Assert.Equal(2, (int)host.Delete(Api + "RemoveOpenByCulture?id=fr-FR"));
                Assert.Equal(new[] { "1101 de-DE" }, Pending(host));

                // A second call finds no French node and returns 0.
                Assert.Equal(0, (int)host.Delete(Api + "RemoveOpenByCulture?id=fr-FR"));
                var left = nodes.First(n => (int)n["MasterNodeId"] == 1101 && (string)n["Culture"]["Name"] == "de-DE");
                // The remaining node still loads its groups, so the removals touched only their
                // own nodes.
                Assert.NotEmpty(host.Get(Api + "GetNode?id=" + left["Id"])["Groups"]);
            }
        }

        [Fact]
        public void SavingAMasterPageQueuesItButSortingDoesNot()
        {
            using (var host = HostWithSet())
            {
                // Reordering the children of 1100 must not queue any page.
                host.Post(Content + "PostSort?parentId=1100", new[] { 1102, 1101 });
                Assert.Empty(Pending(host));

                var saved = host.Post(Content + "PostSave", new { Id = 1102, Values = new JObject { ["title@en-US"] = "Latest news" } });
                // Saving 1102 without publishing queues it for both targets.
                Assert.Equal(new[] { "1102 de-DE", "1102 fr-FR" }, Pending(host));
                var node = host.Get(Api + "GetAllByCultureAndStatus?id=de-DE&status=0").Single();
                // The queued node records the version id returned by the save.
                Assert.Equal((int)saved["VersionId"], (int)node["ContentVersionId"]);
                var published = CreateNodes(host, 1102)["result"].Single(n => (string)n["Culture"]["Name"] == "de-DE");
                // CreateNodes reads the published source: the title is still "News", not the
                // unpublished "Latest news".
                Assert.Equal("News", (string)published["Groups"][0]["Properties"][0]["Source"]["Value"]);

                var page = host.Post(Content + "PostSave", new { ParentId = 1100, ContentTypeAlias = "page", Name = "Contact" });
                // A new page under 1100 is queued as soon as it is created.
                Assert.Contains(page["Id"] + " fr-FR", Pending(host));
                var edited = host.Post(Content + "PostSave", new { Id = page["Id"], Values = new JObject { ["title@en-US"] = "Contact us" } });
                // Single shows that the later edit updated the German node and added no second
                // one.
                var german = host.Get(Api + "GetAllByCultureAndStatus?id=de-DE&status=0").Single(n => (int)n["MasterNodeId"] == (int)page["Id"]);
                Assert.Equal((int)edited["VersionId"], (int)german["ContentVersionId"]);
            }
        }

        [Fact]
        public void ARegexExclusionTakesOutOnlyTheMatchingProperty()
        {
            using (var host = HostWithSet())
            {
                var set = host.Get("TranslationManager/TranslationSetApi/Get?id=1");
                set["UseRegExProperties"] = true;
                // With UseRegExProperties on, '*' takes every property and '-^bodyText$' removes
                // the one whose alias matches that pattern.
                set["Properties"] = "*,-^bodyText$";
                set["MasterSite"] = JToken.FromObject(new[] { new { Id = 1100, CultureName = "en-US" } });
                host.Post("TranslationManager/TranslationSetApi/SaveSettings?id=1", set);

                var french = CreateNodes(host, 1100)["result"].Single(n => (string)n["Culture"]["Name"] == "fr-FR");
                // The French node of 1100 holds only features, so bodyText is the only property
                // removed.
                Assert.Equal(new[] { "features" }, french["Groups"].SelectMany(g => g["Properties"]).Select(p => (string)p["Alias"]));
            }
        }

        [Fact]
        public void WordsAreCountedOverTheTranslatedProperties()
        {
            using (var host = HostWithSet())
            {
                var count = host.Get(Api + "GetWordCountInfo?id=1101");
                Assert.Equal(1, (int)count["Properties"]);
                // Page 1101 has one translated property holding seven words.
                Assert.Equal(7, (int)count["Words"]);
            }
        }

        [Fact]
        public void PagesOutsideEverySetGiveAFailedAttemptAndNoPagesAnEmptyOne()
        {
            using (var host = HostWithSet())
            {
                // 1300 lies in no set's master, so the call reports failure with this message and
                // creates nothing.
                var outside = CreateNodes(host, 1300);
                Assert.False((bool)outside["success"]);
                Assert.Equal("Missing target nodes, pages may not be correctly linked", (string)outside["error"]["message"]);

                // An empty id list succeeds with an empty result.
                var none = CreateNodes(host);
                Assert.True((bool)none["success"]);
                Assert.Empty(none["result"]);
            }
        }
    }
}
