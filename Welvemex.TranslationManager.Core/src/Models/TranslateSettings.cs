/*
 * Root settings object serialized with unchanged member names, grouping flags and numbers such as
 * BatchSize and CheckPeriod with nested link, notification, licence and tag settings. The
 * constructor creates Notify and Links, while Licence and TagSettings start null, so on a fresh
 * instance only the first two can be read without a null check.
 */
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslateSettings
    {
        /// <summary>
        /// Pre-creating these lets Json.NET's default Auto object-creation handling populate the
        /// existing instances when deserializing.
        /// </summary>
        public TranslateSettings()
        {
            Notify = new TranslateSettings_Notifications();
            Links = new TranslateSettings_Links();
        }

        public bool BackgroundCheck { get; set; }

        public int CheckPeriod { get; set; }

        public bool AutoTranslate { get; set; }

        public bool HideLicenceTab { get; set; }

        public bool IncludeEmpty { get; set; }

        public int BatchSize { get; set; }

        public bool ShowHistory { get; set; }

        public bool Fixup { get; set; }

        public bool ReturnToPending { get; set; }

        public TranslateSettings_Links Links { get; set; }

        public TranslateSettings_Notifications Notify { get; set; }
        public LicenceInfo Licence { get; set; }

        public TagSettings TagSettings { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslateSettings_Links
    {
        public bool UpdatePicked { get; set; }

        public bool UpdateInline { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslateSettings_Notifications
    {
        public string Pending { get; set; }
        public string Approved { get; set; }
        public string Submitted { get; set; }
        public string Received { get; set; }
    }
}
