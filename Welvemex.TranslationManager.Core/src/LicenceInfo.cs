using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welvemex.TranslationManager.Core
{
    /// <summary>
    /// Serialised with the default naming strategy, so JSON property names match the C# names
    /// exactly.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public class LicenceInfo
    {
        /// <summary>
        /// domain licence is valid for
        /// </summary>
        public string Domains { get; set; }

        /// <summary>
        /// licence key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// licence key is valid
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// domain is licenced
        /// </summary>
        public bool Licenced { get; set; }

    }
}
