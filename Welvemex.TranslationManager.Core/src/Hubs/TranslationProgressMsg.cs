/*
 * Progress payload sent over the hub. The default naming strategy keeps Processed, Total and
 * Message exactly as written when serialised.
 */
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Hubs
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationProgressMsg
    {
        public int Processed { get; set; }
        public int Total { get; set; }

        public string Message { get; set; }
    }
}
