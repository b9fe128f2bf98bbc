/*
 * Helpers for reading block-style JSON property values. One pair looks up a document type from a
 * named field of a JObject, either as a Guid key or as an alias string. The other pair turns a
 * stored value into a typed value or a JObject through Umbraco's TryConvertTo, returning null or
 * default when the conversion fails. DetectIsJsonSafe filters out text that looks like JSON but
 * does not parse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.Extensions
{
    public static class JsonBlockExtensions
    {
        public static IContentType GetDocTypeByKey(this IContentTypeService contentTypeService, JObject json, string keyAlias)
        {
            if (json.ContainsKey(keyAlias))
            {
                var contentType = json[keyAlias];

                // The field must convert to a Guid; a value that does not, such as a plain alias
                // string, skips the lookup and the method returns null.
                var attempt = contentType.TryConvertTo<System.Guid>();

                if (attempt.Success)
                {
                    return contentTypeService.Get(attempt.Result);
                }
            }

            return null;
        }

        public static IContentType GetDocTypeByAlias(this IContentTypeService contentTypeService, JObject json, string alias)
        {
            if (json.ContainsKey(alias))
            {
                var contentType = json[alias];

                // The alias variant converts the field to a string and asks the service for the
                // type by that alias.
                var attempt = contentType.TryConvertTo<string>();

                if (attempt.Success)
                {
                    return contentTypeService.Get(attempt.Result);
                }
            }

            return null;
        }

        public static JObject GetJsonValue(this object value)
        {
            // nastiest way to check it is valid json.
            var jsonText = GetValueAs<string>(value);
            // Null, empty or whitespace text returns null here. Any other text is handed to
            // DeserializeObject as it stands.
            if (string.IsNullOrWhiteSpace(jsonText))
                return null;

            var json = JsonConvert.DeserializeObject<JObject>(jsonText);
            if (json == null) 
                return null;

            return json;
        }

        public static TObject GetValueAs<TObject>(this object value)
        {
            if (value == null)
                return default(TObject);

            // The Attempt is tested directly as a bool. A failed conversion gives
            // default(TObject), for example null for string or 0 for int.
            var attempt = value.TryConvertTo<TObject>();
            if (!attempt)
                return default(TObject);

            return attempt.Result;
        }

		public static bool DetectIsJsonSafe(this string value)
		{
            // The cheap shape check runs first, so only text it accepts pays for a full JToken
            // parse.
            if (!Umbraco.Core.StringExtensions.DetectIsJson(value))
                return false;

            try
            {
                var data = JToken.Parse(value);
                return true;
            }
            catch
            {
                // this should catch anything, that starts like json, but isn't.
                // so '[this] test is not nice text'
                // which is a pain when the text starts with 'Here are [a link]'
                return false;
            }
		}
    }
}
