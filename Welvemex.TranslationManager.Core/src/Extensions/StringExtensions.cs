/*
 * Packs and unpacks "id|name" strings, and turns text into a JSON token when it parses as JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welvemex.TranslationManager.Core.Extensions
{
	public static class StringExtensions
	{
		// String|id, string

		public static string ExtractId(this string value)
		{
			if (value.IndexOf('|') == -1)
				return value;

			// Keeps the text before the first pipe, so "1234|Home" gives "1234"; text with no pipe
			// comes back whole.
			return value.Substring(0, value.IndexOf('|'));
		}

		public static string AppendToId(this string value, string name)
		{
			return value + "|" + name;
		}

		public static string AppendToId(this int id, string name)
		{
			return string.Format("{0}|{1}", id, name);
		}

		public static JToken GetAsJsonToken(this string value)
		{
			// Text that passes Umbraco's JSON detection but then fails to parse comes back as a
			// plain string value token, just like non-JSON text.
			if (Umbraco.Core.StringExtensions.DetectIsJson(value))
			{
				try
				{
					return JToken.Parse(value);
				}
				catch {
					// it's not really json
					return value;
				}
			}

			// not json
			return value;
		}

	}
}
