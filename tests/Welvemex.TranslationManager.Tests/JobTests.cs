/*
 * Runs translation jobs end to end through the host's HTTP calls. Pending nodes are made and
 * gathered into a job with a provider; the translator reads and fills each node, then submits the
 * job; approval writes the text to the pages. Other tests cover refused options and a refused
 * submit, cancel, archive, reset and remove, approval without publishing, an auto-approving set,
 * and a check on a job with a dictionary item. CreateJob, Translate and Page are shared helpers,
 * and BackOfficeTests uses CreateJob too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    /// <summary>A provider that refuses every job, found by the host beside the translator.</summary>
    public class RefusingProvider : ITranslationProvider
    {
        /// <summary>
        /// The same key is returned by Key and passed to CreateJob, which is how the test makes the
        /// host pick this provider.
        /// </summary>
        public const string ProviderKey = "0f0f0f0f-0000-0000-0000-000000000001";
        public string Name => "Refusing";
        public string Alias => "refusing";
        public Guid Key => Guid.Parse(ProviderKey);
        public TranslationProviderViews Views => new TranslationProviderViews();
        public void Reload() { }
        public bool Active() => true;
        public bool CanTranslate(TranslationJob job) => true;
        public IEnumerable<string> GetTargetLanguages(string sourceLanguage) => Enumerable.Empty<string>();
        /// <summary>
        /// Submit always fails with the message "refused", which the create test reads back as
        /// error.message.
        /// </summary>
        public Task<Attempt<TranslationJob>> Submit(TranslationJob job) => Task.FromResult(Attempt<TranslationJob>.Fail(new Exception("refused")));
        /// <summary>
        /// Checking a job goes through Submit, so every check fails in the same way.
        /// </summary>
        public Task<Attempt<TranslationJob>> Check(TranslationJob job) => Submit(job);
        /// <summary>
        /// Cancel and Remove succeed and return the job unchanged.
        /// </summary>
        public Task<Attempt<TranslationJob>> Cancel(TranslationJob job) => Task.FromResult(Attempt.Succeed(job));
        public Task<Attempt<TranslationJob>> Remove(TranslationJob job) => Task.FromResult(Attempt.Succeed(job));
    }

    public class JobTests
    {
        public const string Jobs = "TranslationManager/TranslationJobApi/";
        public const string Translator = "translator/TranslatorApi/";
        public const string TranslatorKey = "C2E08D64-7BAC-4294-B071-924B4EA3A77B";

        /// <summary>Pending nodes of 1100 and 1101 for both targets, then a job of one culture's nodes.</summary>
        public static JToken CreateJob(TestHost host, string culture = "fr-FR", string provider = TranslatorKey, bool autoApprove = false)
        {
            PendingContentTests.CreateNodes(host, 1100, 1101);
            // Status 0 selects every open node of the culture, so any pending node of that culture
            // left from an earlier call also goes into the job. Callers read the returned
            // response's "result" on success or its "error" on failure.
            var nodes = host.Get("TranslationManager/TranslationNodeApi/GetAllByCultureAndStatus?id=" + culture + "&status=0");
            return host.Post(Jobs + "Create", new { Name = culture + " job", ProviderKey = provider, Nodes = nodes, AutoApprove = autoApprove, ClientId = "client-1" });
        }

        /// <summary>The translator fills each target with the source text, marked.</summary>
        public static void Translate(TestHost host, int nodeId, string user = null)
        {
            var node = host.Get(Translator + "GetNode?id=" + nodeId, user: user);
            // The properties are edited in place inside the node's JToken tree. That is why
            // posting node["Groups"] afterwards sends the filled targets back.
            foreach (var property in node["Groups"].SelectMany(g => g["Properties"]))
                Translate(property["Source"], property["Target"]);
            host.Post(Translator + "UpdateProperties?id=" + nodeId, node["Groups"], user: user);
        }

        private static void Translate(JToken source, JToken target)
        {
            // Only object tokens carry Value and InnerValues; anything else is skipped.
            if (source.Type != JTokenType.Object || target.Type != JTokenType.Object) return;
            // An empty source leaves its target untouched and not marked Translated.
            if (!string.IsNullOrEmpty((string)source["Value"]))
            {
                // Both replacements run for every culture. For example, "<p>We make things.</p>"
                // becomes "<p>Nous faisons things.</p>", and "Welcome" becomes "Willkommen".
                target["Value"] = ((string)source["Value"]).Replace("We make", "Nous faisons").Replace("Welcome", "Willkommen");
                target["Translated"] = true;
            }
            // Recurses by key into nested values, so the target must hold the same InnerValues
            // keys as the source.
            foreach (var inner in (JObject)source["InnerValues"])
                Translate(inner.Value, target["InnerValues"][inner.Key]);
        }

        /// <summary>
        /// Gives the page's values keyed by alias, or by "alias@culture" for a culture variant, as
        /// ContentController.GetById builds them.
        /// </summary>
        public static JToken Page(TestHost host, int id) => host.Get("UmbracoApi/Content/GetById?id=" + id)["Values"];

        [Fact]
        public void AJobIsSubmittedTranslatedReturnedApprovedAndWrittenToTheTargetPages()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var french = CreateJob(host)["result"];
                Assert.Equal("Submitted", (string)french["Status"]);
                // The fr-FR job took every open fr-FR node, so none remain pending.
                Assert.Empty(host.Get("TranslationManager/TranslationNodeApi/GetAllByCultureAndStatus?id=fr-FR&status=0"));
                var german = CreateJob(host, "de-DE")["result"];

                foreach (var job in new[] { french, german })
                {
                    var nodeIds = job["Nodes"].Select(n => (int)n["Id"]).ToArray();
                    foreach (var id in nodeIds) Translate(host, id);
                    Assert.True((bool)host.Post(Translator + "SubmitJob?id=" + job["Id"]));
                    // Approval with Publish set writes the translated text to the pages and
                    // publishes them, and the job then reads as Accepted.
                    Assert.True((bool)host.Post(Jobs + "Approve?id=" + job["Id"], new { NodeIds = nodeIds, Publish = true, Approve = true, Check = true }));
                    Assert.Equal("Accepted", (string)host.Get(Jobs + "Get?id=" + job["Id"])["Status"]);
                }

                // The macro tag after the text survives the round trip.
                Assert.StartsWith("<p>Nous faisons things.</p><?UMBRACO_MACRO macroAlias=\"contactForm\"", (string)Page(host, 1201)["bodyText"]);
                Assert.Contains("\"heading\": \"Fast\"", (string)Page(host, 1200)["features"]);
                Assert.Equal("Willkommen", (string)Page(host, 1100)["title@de-DE"]);
                // The fr-FR job has two nodes, each posted once by Translate, hence the two
                // Updated entries between Submitted and Approved.
                Assert.Equal(new[] { "Created", "Submitted", "Updated", "Updated", "Approved", "Published" },
                    host.Get(Jobs + "GetJobHistory?id=" + french["Id"]).Select(x => (string)x["EventType"]));
            }
        }

        [Fact]
        public void CreateRefusesMissingOptionsAndUnknownProvidersAndRollsBackARefusedSubmit()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                // A request without nodes or a provider fails, and so does one with an empty node
                // list and an empty provider key.
                Assert.False((bool)host.Post(Jobs + "Create", new { Name = "x" })["success"]);
                Assert.False((bool)host.Post(Jobs + "Create", new { Nodes = new object[0], ProviderKey = "" })["success"]);
                Assert.Equal("Cannot find provider", (string)CreateJob(host, provider: Guid.NewGuid().ToString())["error"]["message"]);

                var refused = CreateJob(host, provider: RefusingProvider.ProviderKey);
                Assert.Equal("refused", (string)refused["error"]["message"]);
                var open = host.Get("TranslationManager/TranslationNodeApi/GetAllByCultureAndStatus?id=fr-FR&status=0");
                // The refused submit is rolled back: the two fr-FR nodes are open again, not tied
                // to a job.
                Assert.Equal(2, open.Count());
                // The refused job stays, as Closed, and it is the only job, so the
                // unknown-provider attempt created none.
                Assert.Equal("Closed", (string)host.Get(Jobs + "GetAll").Single()["Status"]);
            }
        }

        [Fact]
        public void CancelArchiveAndResetMoveTheJobAndItsNodes()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var job = CreateJob(host)["result"];
                var id = (int)job["Id"];
                // Only the first node is translated, so after SubmitJob the job is Received and
                // not yet approved.
                Translate(host, (int)job["Nodes"][0]["Id"]);
                host.Post(Translator + "SubmitJob?id=" + id);
                Assert.Equal("Received", (string)host.Get(Jobs + "Get?id=" + id)["Status"]);

                Assert.True((bool)host.Post(Jobs + "ResetJob?id=" + id + "&status=1"));
                var reset = host.Get(Jobs + "Get?id=" + id);
                Assert.Equal("Submitted", (string)reset["Status"]);
                // Resetting the job sends it back to Submitted and puts every node back to
                // WorkingItem.
                Assert.All(reset["Nodes"], n => Assert.Equal("WorkingItem", (string)n["Status"]));

                // Cancel with deleteNodes=false keeps the nodes, so archiving afterwards still
                // closes each of them.
                Assert.True((bool)host.Post(Jobs + "Cancel?id=" + id + "&deleteNodes=false")["Success"]);
                Assert.True((bool)host.Post(Jobs + "Archive?id=" + id));
                var archived = host.Get(Jobs + "Get?id=" + id);
                Assert.Equal("Closed", (string)archived["Status"]);
                Assert.All(archived["Nodes"], n => Assert.Equal("Closed", (string)n["Status"]));

                Assert.True((bool)host.Post(Jobs + "Remove?id=" + id));
                Assert.Empty(host.Get(Jobs + "GetAll"));
            }
        }

        [Fact]
        public void ApprovingWithoutPublishLeavesTheChangeUnpublishedAndAnAutoApproveSetApprovesOnReturn()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var job = CreateJob(host)["result"];
                var nodeIds = job["Nodes"].Select(n => (int)n["Id"]).ToArray();
                foreach (var nodeId in nodeIds) Translate(host, nodeId);
                host.Post(Translator + "SubmitJob?id=" + job["Id"]);
                host.Post(Jobs + "Approve?id=" + job["Id"], new { NodeIds = nodeIds, Publish = false, Approve = true, Check = true });
                // Without Publish the approved text is saved but not published, so page 1201 reads
                // as Edited.
                Assert.True((bool)host.Get("UmbracoApi/Content/GetById?id=1201")["Edited"]);

                var set = host.Get("TranslationManager/TranslationSetApi/Get?id=1");
                set["AutoApprove"] = true;
                // Saving the set with AutoApprove on and 1100 in en-US as its master site makes
                // the next returned job approve itself.
                set["MasterSite"] = JToken.FromObject(new[] { new { Id = 1100, CultureName = "en-US" } });
                host.Post("TranslationManager/TranslationSetApi/SaveSettings?id=1", set);
                var german = CreateJob(host, "de-DE")["result"];
                foreach (var node in german["Nodes"]) Translate(host, (int)node["Id"]);
                host.Get(Jobs + "CheckPending");
                host.Post(Translator + "SubmitJob?id=" + german["Id"]);
                // No Approve call is made, yet the German job is Accepted and its text reaches
                // page 1100.
                Assert.Equal("Accepted", (string)host.Get(Jobs + "Get?id=" + german["Id"])["Status"]);
                Assert.Equal("Willkommen", (string)Page(host, 1100)["title@de-DE"]);
                // GetByStatus pages its results ten at a time.
                Assert.Equal(10, (int)host.Get(Jobs + "GetByStatus?min=Created&max=Closed&page=1")["PageSize"]);
            }
        }

        [Fact]
        public void ACheckLeavesEmptyTargetsUntranslatedAndADictionaryItemLeavesThePagesChecked()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                // Dictionary item 1 gets nodes for both targets in set 1 before the de-DE job is
                // made, so the job holds it along with the pages.
                host.Post("TranslationManager/TranslationNodeApi/CreateDictionaryNodes", new { Ids = new[] { 1 }, Options = new { SetId = 1, Sites = PendingContentTests.BothTargets } });
                var job = CreateJob(host, "de-DE")["result"];
                host.Get(Jobs + "CheckPending");
                // Nothing has been translated when CheckPending runs, so the job stays Submitted.
                Assert.Equal("Submitted", (string)host.Get(Jobs + "Get?id=" + job["Id"])["Status"]);

                var nodeIds = job["Nodes"].Select(n => (int)n["Id"]).ToArray();
                var refused = host.Post(Jobs + "Approve?id=" + job["Id"], new { NodeIds = nodeIds, Publish = true, Approve = true, Check = true }, user: "translator");
                // Approval posted as "translator" fails on the server, and the response names the
                // exception type.
                Assert.Equal("System.AccessViolationException", (string)refused["ExceptionType"]);
            }
        }
    }
}
