/*
 * Converts between the text stored in database columns and model values: objects to and from JSON
 * with Newtonsoft.Json, and cultures to and from culture names. The mapping classes call these
 * helpers, so null or empty columns become default values instead of errors.
 */
using Welvemex.TranslationManager.Core.Models;
using System.Globalization;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal static class Map
    {
        internal static TObject FromJson<TObject>(string source)
        {
            if (source == null)
            {
                return default(TObject);
            }

            return JsonConvert.DeserializeObject<TObject>(source);
        }

        internal static string ToJson<TObject>(TObject source)
        {
            if (source == null)
            {
                // A null object is stored as the text "{}" rather than as a null column.
                return "{}";
            }

            return JsonConvert.SerializeObject(source);
        }

        internal static CultureInfoView ToCulture(string source)
        {
            if (!string.IsNullOrEmpty(source))
            {
                // GetCultureInfo throws for a name it does not recognise, so an unknown stored
                // name makes the mapping fail here.
                return CultureInfo.GetCultureInfo(source).ToCultureInfoView();
            }

            // A null or empty name gives an empty view rather than null.
            return new CultureInfoView();
        }

        internal static string FromCulture(CultureInfoView source)
        {
            if(source != null)
            {
                return source.Name;
            }

            return string.Empty;
        }
    }
}
