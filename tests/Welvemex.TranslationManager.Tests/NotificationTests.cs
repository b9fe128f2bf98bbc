/*
 * Checks the mails and hub messages raised while pending nodes and jobs are created. Mails are
 * read back as files written under App_Data/Mail in the host's folder. Log lines captured by
 * TestHost show the recipient lists and the hub calls. Addresses come from the global Notify
 * settings or from a set's own notify settings.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Returns the text of every mail file, or an empty array while the Mail folder does not
        /// exist.
        /// </summary>
        private static string[] Mails(TestHost host)
        {
            var folder = Path.Combine(host.Folder, "App_Data", "Mail");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : new string[0];
        }

        [Fact]
        public void PendingAndSubmittedMailsCarryTheJobAndTheHubHearsTheCreateCall()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                var settings = host.Get("TranslationManager/TranslationSettingsApi/GetSettings");
                settings["Notify"]["Pending"] = "editor@localhost";
                settings["Notify"]["Submitted"] = "manager@localhost";
                host.Post("TranslationManager/TranslationSettingsApi/SaveSettings", settings);

                JobTests.CreateJob(host);

                var mails = Mails(host);
                // This single CreateJob call is expected to produce four Pending mails and one
                // Submitted mail.
                Assert.Equal(4, mails.Count(m => m.Contains("Subject: Pending translations")));
                Assert.Contains(mails, m => m.Contains("pending translation into French (France) (fr-FR)"));
                var submitted = mails.Single(m => m.Contains("Subject: Submitted Translations"));
                Assert.Contains("&quot;fr-FR job&quot;, English (United States) to French (France) with 2 page(s)", submitted);
                // The log shows the Submitted address joined after translations@localhost with a
                // semicolon.
                Assert.Contains("to translations@localhost;manager@localhost", host.Log.ToString());
                // The hub message reaches client-1 with the job's culture and the provider name.
                Assert.Contains("-> client-1: [\"Creating Job (French (France)) with Translator Dashboard\"]", host.Log.ToString());
            }
        }

        [Fact]
        public void NoAddressSendsNothingAndASetsOwnAddressesAndAMissingTemplateAreUsed()
        {
            using (var host = PendingContentTests.HostWithSet())
            {
                PendingContentTests.CreateNodes(host, 1101);
                // With no Notify address saved, creating nodes writes no mail.
                Assert.Empty(Mails(host));

                var key = (string)host.Get("TranslationManager/TranslationSetApi/Get?id=1")["Key"];
                // Inherit = false gives set 1 its own Pending address instead of the global one.
                host.Post("TranslationManager/TranslationSetApi/SaveNotifySettings", new { SetKey = key, Inherit = false, Pending = "set@localhost" });
                // With the Pending template deleted, the mail body falls back to "<p>{id}
                // Pending</p>", and the placeholder is left as it is.
                File.Delete(Path.Combine(host.Folder, "App_Plugins", "TranslationManager", "emails", "Pending.html"));
                PendingContentTests.CreateNodes(host, 1102);

                Assert.All(Mails(host), m => Assert.Contains("<p>{id} Pending</p>", m));
                // Two mails are expected for page 1102 and its two target cultures.
                Assert.Equal(2, Mails(host).Length);
                Assert.Contains("Mail \"Pending translations\" to translations@localhost;set@localhost", host.Log.ToString());
            }
        }
    }
}
