using System.Linq;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class SettingsAndLicenceTests
    {
        private const string Settings = "TranslationManager/TranslationSettingsApi/";
        private const string Sets = "TranslationManager/TranslationSetApi/";

        [Fact]
        public void SettingsAreSavedToTheConfigAndReadBackAfterARestart()
        {
            using (var host = new TestHost())
            {
                var settings = host.Get(Settings + "GetSettings");
                settings["Notify"]["Pending"] = "pending@localhost";
                host.Post(Settings + "SaveSettings", settings);
                settings["BatchSize"] = 40;
                // Null sections in the second save do not erase the saved Notify address, as the
                // read-back after the restart shows.
                settings["Notify"] = settings["Links"] = settings["TagSettings"] = null;
                host.Post(Settings + "SaveSettings", settings);

                // Restart stops the process and starts a new one on the same folder, so only what
                // was written to disk is read back.
                host.Restart();

                settings = host.Get(Settings + "GetSettings");
                Assert.Equal(40, (int)settings["BatchSize"]);
                Assert.Equal("pending@localhost", (string)settings["Notify"]["Pending"]);
                Assert.Equal("8.2.0.0", (string)host.Get(Settings + "GetSetup")["CoreVersion"]);
                Assert.Equal("unknown", (string)host.Get(Settings + "GetUpdate")["Version"]);

                const string Providers = "TranslationManager/TranslationProviderApi/";
                var key = (string)host.Get(Providers + "GetProviders").Single(p => (string)p["Name"] == "Translator Dashboard")["Key"];
                // The page size is sent as the string "20" and read back as a number.
                host.Post(Providers + "SaveSettings?id=" + key, new { pageSize = "20" });
                Assert.Equal(20, (int)host.Get(Providers + "GetSettings?id=" + key)["pageSize"]);
            }
        }

        [Fact]
        public void LocalhostCountsAsLicencedAndAnotherHostDoesNot()
        {
            using (var host = new TestHost())
            {
                Assert.True((bool)host.Get(Sets + "IsLicenced"));
                // The status is 'no-local' for localhost and 'no' for another host name.
                Assert.Equal("no-local", (string)host.Get(Sets + "LicenceStatus"));

                Assert.False((bool)host.Get(Sets + "IsLicenced", "127.0.0.1"));
                Assert.Equal("no", (string)host.Get(Sets + "LicenceStatus", "127.0.0.1"));
                Assert.False((bool)host.Get(Settings + "CheckLicence", "127.0.0.1"));
            }
        }

        [Fact]
        public void WithoutALicenceOnlyTheFirstTargetIsKeptAndTheSaveReportsAnError()
        {
            using (var host = new TestHost())
            {
                // The save both stores the set and returns an error body.
                var error = host.Post(Sets + "SaveSettings?id=0", TranslationSetTests.MainSet, "127.0.0.1");

                Assert.Contains("one target language", (string)error["ExceptionMessage"]);
                var sites = host.Get(Sets + "List").Single()["Sites"];
                // Of the targets fr-FR and de-DE, only the first one, fr-FR, was kept.
                Assert.Equal("fr-FR", (string)sites.Single()["CultureName"]);
            }
        }
    }
}
