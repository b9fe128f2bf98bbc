/*
 * Carries a source and a target string for a clone request, serialized with property names as
 * declared.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public class CloneNodeOptions
    {
        public string Source { get; set; }
        public string Target { get; set; }
    }
}
