using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welvemex.TranslationManager.Core.Models
{
    /// <summary>
    /// Licence status 
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LicenceState
    {
        /// <summary>
        /// Serialised by name. The gap before DomainInvalid keeps failure states below Licenced.
        /// </summary>
        None = 0,
        Expired = 1,
        Invalid = 2,
        TrialMode = 5,

        DomainInvalid = 9,
        Licenced = 10,
        Local = 15,
        /// <summary>
        /// Bound for comparisons: from Valid on, the licence is good.
        /// </summary>
        Valid = Licenced
    }
}
