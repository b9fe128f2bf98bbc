/*
 * Carries one per-job flag, AutoApprove, serialized in JSON under its unchanged C# name.
 */
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class JobOptions
    {
        public bool AutoApprove { get; set; }
    }
}
