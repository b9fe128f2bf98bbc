/*
 * Settings object exchanged as JSON, grouping general flags and numbers with nested link,
 * notification and tag options. Every class here keeps its JSON keys exactly as declared, such as
 * BatchSize, even where the serializer would otherwise camel-case them.
 */
using System.Net.Http;
using Welvemex.TranslationManager.Core.Providers;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;
using Newtonsoft.Json;
using Umbraco.Core; 

namespace Welvemex.TranslationManager.Core.Controllers
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslateSettings
    {
        /// <summary>
        /// Links and Notify start as empty objects so callers can set their members without a null
        /// check, while Licence and TagSettings start null.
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
        public bool ShowHistory {get;set;}
        public bool Fixup { get; set; }
        public TranslateSettings_Links Links { get; set;}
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

    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TagSettings
    {
        public string Tags { get; set; }
        public string Attributes { get; set; }
    }

}
