using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class LinkUpdaterTests
    {
        private const string Udi = "umb://document/a100000000000000000000000000";

        /// <summary>The fr-FR job of 1100 and 1101, translated, returned and approved with publish.</summary>
        private static void ApproveFrenchJob(TestHost host)
        {
            var job = JobTests.CreateJob(host)["result"];
            var nodeIds = job["Nodes"].Select(n => (int)n["Id"]).ToArray();
            foreach (var id in nodeIds) JobTests.Translate(host, id);
            host.Post(JobTests.Translator + "SubmitJob?id=" + job["Id"]);
            Assert.True((bool)host.Post(JobTests.Jobs + "Approve?id=" + job["Id"], new { NodeIds = nodeIds, Publish = true, Approve = true, Check = true }));
        }

        [Fact]
        public void ApprovingTheFrenchHomePagePointsItsPickerAndRichTextLinkAtTheFrenchAboutPage()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                ApproveFrenchJob(host);

                var page = JobTests.Page(host, 1200);
                Assert.Equal(Udi + "1201", (string)page["relatedPage"]);
                Assert.Equal("<p>Hello, and <a href=\"/{localLink:" + Udi + "1201}\" title=\"A propos\">read about us</a>.</p>", (string)page["bodyText"]);
                Assert.False((bool)host.Get("UmbracoApi/Content/GetById?id=1200")["Edited"]);
            }
        }

        [Fact]
        public void WithLinksPickersOffTheLinksStayOnTheMasterPages()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var settings = host.Get("TranslationManager/TranslationSettingsApi/GetSettings");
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
                var body = "<p><a href=\"/{localLink:" + Udi + "1102}\" title=\"Latest\">news</a> and <a href=\"/{localLink:" + Udi + "1101}\">us</a></p>"
                    + "<?UMBRACO_MACRO macroAlias=\"teaser\" page=\"" + Udi + "1101\" />";
                host.Post("UmbracoApi/Content/PostSave", new { Id = 1100, Values = new JObject { ["bodyText"] = body, ["relatedPage"] = Udi + "1102" }, Publish = true });
                ApproveFrenchJob(host);

                var page = JobTests.Page(host, 1200);
                Assert.Equal(Udi + "1102", (string)page["relatedPage"]);
                Assert.Equal("<p><a href=\"/{localLink:" + Udi + "1102}\" title=\"News\">news</a> and <a href=\"/{localLink:" + Udi + "1201}\">us</a></p>"
                    + "<?UMBRACO_MACRO macroAlias=\"teaser\" page=\"" + Udi + "1201\" />", (string)page["bodyText"]);
            }
        }
    }
}
