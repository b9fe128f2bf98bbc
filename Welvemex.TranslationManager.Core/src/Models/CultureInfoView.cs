/*
 * Serializable culture snapshot whose members keep their C# names in JSON; ToCultureInfo rebuilds
 * a culture from Name alone.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class CultureInfoView
    {
        public int Id { get; set; }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string TwoLetterISOLanguageName { get; set; }
        public string ThreeLetterISOLanguageName { get; set; }
        public string ThreeLetterWindowsLanguageName { get; set; }

        public CultureInfo ToCultureInfo()
        {
            // GetCultureInfo returns a cached read-only instance and throws for a null or unknown
            // Name.
            return CultureInfo.GetCultureInfo(this.Name);
        }
    }
}
