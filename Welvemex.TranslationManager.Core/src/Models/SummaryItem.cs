/*
 * Serializable row pairing a display name and a name with an integer count; it computes nothing
 * itself.
 */
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class SummaryItem
    {
        public string DisplayName { get; set; }
        public int Count { get; set; }

        public string Name { get; set; }
    }
}
