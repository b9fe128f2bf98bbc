/*
 * Carries a version string, a message and a link as plain strings, serialized under their
 * unchanged member names.
 */
using Newtonsoft.Json;
using System;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslateUpdate
    {
        public string Version { get; set; }
        public string Message { get; set; }
        public string Link { get; set; }
    }
}
