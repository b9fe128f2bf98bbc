/*
 * Holds tag and attribute settings as two raw strings, serialized under their unchanged member
 * names.
 */
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TagSettings
    {
        public string Tags { get; set; }
        public string Attributes { get; set; }
    }
}
