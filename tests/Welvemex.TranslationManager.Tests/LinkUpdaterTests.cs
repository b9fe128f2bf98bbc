/*
 * Runs a whole French translation job through the host and checks how the links on the French home
 * page 1200 are moved from the master pages to their French counterparts. Each test starts a host
 * with the main set and may first change settings or master content. It then calls
 * ApproveFrenchJob and reads page 1200 back. Links are compared as the Udi prefix followed by a
 * node id, so 1101 is the master page and 1201 its French page.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class LinkUpdaterTests
    {
        /// <summary>
        /// Prefix of a document UDI; tests append a node id to it, so Udi + "1201" is the reference
        /// expected for node 1201.
        /// </summary>
        private const string Udi = "umb://document/a100000000000000000000000000";

        /// <summary>The fr-FR job of 1100 and 1101, translated, returned and approved with publish.</summary>
        private static void ApproveFrenchJob(TestHost host)
        {
            // The job's node ids are collected once, so the same list drives the per-node
            // translation and the Approve request.
            var job = JobTests.CreateJob(host)["result"];
            var nodeIds = job["Nodes"].Select(n => (int)n["Id"]).ToArray();
            // Every node is translated before SubmitJob, and the job is submitted before Approve
            // is called, in that order.
            foreach (var id in nodeIds) JobTests.Translate(host, id);
            host.Post(JobTests.Translator + "SubmitJob?id=" + job["Id"]);
            // Publish = true lets the first test find page 1200 published, with Edited false,
            // after approval.
            Assert.True((bool)host.Post(JobTests.Jobs + "Approve?id=" + job["Id"], new { NodeIds = nodeIds, Publish = true, Approve = true, Check = true }));
        }

        /// <summary>
        /// With default settings the picker and the rich-text anchor both move from 1101 to 1201.
        /// The anchor's title also changes to the French page's "A propos".
        /// </summary>
        [Fact]
        public void ApprovingTheFrenchHomePagePointsItsPickerAndRichTextLinkAtTheFrenchAboutPage()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                ApproveFrenchJob(host);

                var page = JobTests.Page(host, 1200);
                Assert.Equal(Udi + "1201", (string)page["relatedPage"]);
                Assert.Equal("<p>Hello, and <a href=\"/{localLink:" + Udi + "1201}\" title=\"A propos\">read about us</a>.</p>", (string)page["bodyText"]);
                // Edited being false shows that the approval published page 1200 and left no newer
                // draft.
                Assert.False((bool)host.Get("UmbracoApi/Content/GetById?id=1200")["Edited"]);
            }
        }

        /// <summary>
        /// With Links.UpdatePicked off, the French picker stays null and the rich-text link keeps
        /// 1101 and its English title "About".
        /// </summary>
        [Fact]
        public void WithLinksPickersOffTheLinksStayOnTheMasterPages()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var settings = host.Get("TranslationManager/TranslationSettingsApi/GetSettings");
                // Settings are read, changed in place and saved whole, so every other section
                // keeps its value.
                settings["Links"]["UpdatePicked"] = false;
                host.Post("TranslationManager/TranslationSettingsApi/SaveSettings", settings);
                ApproveFrenchJob(host);

                var page = JobTests.Page(host, 1200);
                Assert.Null((string)page["relatedPage"]);
                Assert.Contains("{localLink:" + Udi + "1101}\" title=\"About\"", (string)page["bodyText"]);
            }
        }

        [Fact]
        public void UntranslatedPagesKeepTheirLinksWhileAnchorsWithoutTitleAndMacrosAreRepointed()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                // Master body: a titled link to 1102, which has no page in the job, a link to 1101
                // without a title, and a macro whose page parameter is 1101.
                var body = "<p><a href=\"/{localLink:" + Udi + "1102}\" title=\"Latest\">news</a> and <a href=\"/{localLink:" + Udi + "1101}\">us</a></p>"
                    + "<?UMBRACO_MACRO macroAlias=\"teaser\" page=\"" + Udi + "1101\" />";
                // Saved with Publish, so the job picks up this body and picker as its source.
                host.Post("UmbracoApi/Content/PostSave", new { Id = 1100, Values = new JObject { ["bodyText"] = body, ["relatedPage"] = Udi + "1102" }, Publish = true });
                ApproveFrenchJob(host);

                var page = JobTests.Page(host, 1200);
                // 1102 has no French page in the job, so the picker keeps pointing at the master
                // page.
                Assert.Equal(Udi + "1102", (string)page["relatedPage"]);
                // The 1102 link stays but its title changes from "Latest" to "News". The untitled
                // link and the macro parameter both move from 1101 to 1201.
                Assert.Equal("<p><a href=\"/{localLink:" + Udi + "1102}\" title=\"News\">news</a> and <a href=\"/{localLink:" + Udi + "1201}\">us</a></p>"
                    + "<?UMBRACO_MACRO macroAlias=\"teaser\" page=\"" + Udi + "1201\" />", (string)page["bodyText"]);
            }
        }

        [Fact]
        public void GridControlsOfUnknownEditorsAndBlocksAddedInTheTranslationLeaveTheOtherLinksRepointed()
        {
            // This test builds its own site folder, so site.json can gain a grid and a block list
            // property before the host starts.
            var folder = SiteFolder.Copy();
            var file = Path.Combine(folder, "App_Data", "site.json");
            var site = JObject.Parse(File.ReadAllText(file));
            ((JArray)site["DataTypes"]).Merge(JArray.Parse("[{Id:1051,EditorAlias:'Umbraco.Grid'},{Id:1052,EditorAlias:'Umbraco.BlockList'}]"));
            ((JArray)site["ContentTypes"][0]["Groups"][0]["PropertyTypes"]).Merge(JArray.Parse(
                "[{Id:105,Alias:'grid',PropertyEditorAlias:'Umbraco.Grid',DataTypeId:1051},{Id:106,Alias:'blocks',PropertyEditorAlias:'Umbraco.BlockList',DataTypeId:1052}]"));
            // The model is written back before TestHost is created, because the host is started on
            // this folder.
            File.WriteAllText(file, site.ToString());

            using (var host = new TestHost(folder))
            {
                // The main set is saved by hand, since HostWithSet would start on a fresh folder
                // without the new properties.
                host.Post("TranslationManager/TranslationSetApi/SaveSettings?id=0", TranslationSetTests.MainSet);
                var link = "<a href=\"/{localLink:" + Udi + "1101}\">us</a>";
                // The grid has a control whose editor alias is 'gone', a 'feature' control whose
                // content type alias is 'gone', and an rte control holding the link to 1101.
                var grid = "{sections:[{rows:[{id:'r1',areas:[{controls:[{value:'x',editor:{alias:'gone'}},{value:{dtgeContentTypeAlias:'gone'},editor:{alias:'feature'}},{value:'" + link + "',editor:{alias:'rte'}}]}]}]}]}";
                // Both blocks share one contentTypeKey. 'added' is saved only on the French page
                // 1200, so it has no counterpart in the master.
                var block = new JObject { ["contentTypeKey"] = "b1000000-0000-0000-0000-000000001070", ["text"] = link };
                var added = new JObject { ["contentTypeKey"] = "b1000000-0000-0000-0000-000000001070", ["heading"] = "Neu" };
                host.Post("UmbracoApi/Content/PostSave", new { Id = 1100, Values = new JObject { ["grid"] = grid, ["blocks"] = new JObject { ["contentData"] = new JArray(block) }.ToString() }, Publish = true });
                // 1200 is saved without publish; its draft holds one block more than the master's.
                host.Post("UmbracoApi/Content/PostSave", new { Id = 1200, Values = new JObject { ["blocks"] = new JObject { ["contentData"] = new JArray(block, added) }.ToString() } });
                ApproveFrenchJob(host);

                var page = JobTests.Page(host, 1200);
                Assert.Contains(Udi + "1201", (string)page["grid"]);
                Assert.Contains(Udi + "1201", (string)page["blocks"]);
                // No reference to 1101 may be left in either property, so the unknown grid entries
                // and the extra block did not stop the other links from moving.
                Assert.DoesNotContain(Udi + "1101", (string)page["grid"] + page["blocks"]);
            }
        }
    }
}
