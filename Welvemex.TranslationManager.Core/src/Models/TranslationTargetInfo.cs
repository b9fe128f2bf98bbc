using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    /// <summary>
    /// Result of checking a set and site pairing.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationTargetInfo
    {
        /// <summary>
        ///  if 0 then we are creating a new set. (or adding a site)
        /// </summary>
        public int SetId { get; set; }

        /// <summary>
        ///  the node we are targetting.
        /// </summary>
        public int SiteId { get; set; }

        /// <summary>
        ///  is this combination valid?
        /// </summary>
        public bool Valid { get; set; }
    }
}
