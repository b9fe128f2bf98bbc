/*
 * Compacts JSON text into single-line form. Input that does not look like JSON, or that fails to
 * parse, comes back unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Extensions
{
    public static class JsonStringExtensions
    {
        public static string GetEscapedJsonValue(this string value)
        {
            try
            {
                // Formatting.None re-serialises without whitespace, so { "a": 1 } becomes {"a":1}.
                return JToken.Parse(value).ToString(Formatting.None);
            }
            catch
            {
                return value;
            }
        }

        public static string GetSafeEscapedJson(this string value)
        {
            if (!value.DetectIsJson())
                return value;

            return value.GetEscapedJsonValue();
        }
    }
}
