/*
 * Checks that translation sets are saved, looked up by id, key, master node and target node, and
 * deleted. It also checks that an unknown culture is refused. MainSet is shared with the other
 * test classes. Its master root is 1100 in en-US, with fr-FR on 1200 and de-DE on 1100 itself, and
 * CopyOnCreate set.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class TranslationSetTests
    {
        private const string Api = "TranslationManager/TranslationSetApi/";

        public static readonly object MainSet = new
        {
            Name = "Main",
            MasterSite = new[] { new { Id = 1100, CultureName = "en-US" } },
            Sites = new[] { new { Id = 1200, CultureName = "fr-FR" }, new { Id = 1100, CultureName = "de-DE" } },
            CopyOnCreate = true
        };

        [Fact]
        public void SetsAreSavedFoundAndDeleted()
        {
            using (var host = new TestHost())
            {
                // Saving with id=0 creates a set and returns its new id.
                var id = (int)host.Post(Api + "SaveSettings?id=0", MainSet);
                var key = (string)host.Get(Api + "Get?id=" + id)["Key"];

                Assert.Equal("Main", (string)host.Get(Api + "List").Single()["Name"]);
                Assert.Equal(id, (int)host.Get(Api + "GetByKey?id=" + key)["Id"]);
                // 1103 is found through the master tree and 1201 through the French target tree.
                Assert.Equal(id, (int)host.Get(Api + "GetByNode?id=1103").Single()["Id"]);
                Assert.Equal(id, (int)host.Get(Api + "GetByTargetNode?id=1201").Single()["Id"]);
                Assert.True((bool)host.Get(Api + "IsInAnyMaster?id=1103"));
                Assert.False((bool)host.Get(Api + "IsInAnyMaster?id=1300"));
                // GetContentInfo of 1100 lists the master culture and de-DE, which sits on the
                // same node; fr-FR lives on 1200.
                Assert.Equal(new[] { "en-US", "de-DE" }, host.Get(Api + "GetContentInfo?id=1100").Select(x => (string)x["Name"]));

                // The parent of 1103 has no fr-FR page to copy it under; the de-DE target is the master itself.
                var targets = host.Post(Api + "CheckTargets?id=1103");
                // One result per target, in the order of Sites.
                Assert.Equal(new[] { false, true }, targets.Select(x => (bool)x["Valid"]));

                host.Post(Api + "SaveNotifySettings", new { SetKey = key, Inherit = false, Pending = "editor@localhost" });
                Assert.Equal("editor@localhost", (string)host.Get(Api + "GetNotifySettings?id=" + key)["Pending"]);

                // Delete returns true, and the list is empty afterwards.
                Assert.True((bool)host.Delete(Api + "Delete?id=" + id));
                Assert.Empty(host.Get(Api + "List"));
            }
        }

        [Fact]
        public void AnUnknownCultureIsRefusedBeforeAnythingIsStored()
        {
            using (var host = new TestHost())
            {
                var error = host.Post(Api + "SaveSettings?id=0", new
                {
                    Name = "Bad",
                    MasterSite = new[] { new { Id = 1100, CultureName = "en-US" } },
                    Sites = new[] { new { Id = 1200, CultureName = "xx-NOPE" } }
                });

                // The type name holds CultureNotFound, and the empty list shows that no set was
                // stored.
                Assert.Contains("CultureNotFound", (string)error["ExceptionType"]);
                Assert.Empty(host.Get(Api + "List"));
            }
        }
    }
}
