using System.Xml.Linq;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Extensions
{
	public static class XElementExtensions
	{
		// using this to deal with anonymous XLiffs where an XLIFF might be generated 
		// without all the elements, that are there 
		// because of serialziation rules, so we just need to deal with stuff sometimes
		// popping up as NULLS

		public static string ValueOrDefault(this XElement node, string defaultValue)
		{
			// A missing element yields the default, so sparse XLIFF files can be read without null
			// checks.
			if (node == null)
				return defaultValue;

			return node.Value;           
		}

		public static bool ValueOrDefault(this XElement node, bool defaultValue)
		{
			if (node == null)
				return defaultValue;

			bool value;
			// Text that does not parse as a bool also yields the default rather than throwing.
			if (bool.TryParse(node.Value, out value))
				return value;

			return defaultValue;
		}

		public static string ValueOrDefault(this XAttribute attrib, string defaultValue)
		{
			if (attrib == null)
				return defaultValue;

			return attrib.Value;
		}

		public static int ValueOrDefault(this XAttribute attrib, int defaultValue)
		{
			if (attrib == null)
				return defaultValue;

			int value;
			// Non-numeric or out-of-range text falls back to the default.
			if (int.TryParse(attrib.Value, out value))
				return value;

			return defaultValue;
		}

		public static bool ValueOrDefault(this XAttribute attrib, bool defaultValue)
		{
			if (attrib == null)
				return defaultValue;

			bool value;
			if (bool.TryParse(attrib.Value, out value))
				return value;

			return defaultValue;
		}

		public static TValue ValueOrDefault<TValue>(this XAttribute attrib, TValue defaultValue)
		{
			if (attrib == null)
				return defaultValue;

			// Uses the platform's TryConvertTo; a failed conversion returns the default instead of
			// throwing.
			var attempt = attrib.Value.TryConvertTo<TValue>();
			if (attempt)
				return attempt.Result;

			return defaultValue;
		}

	}
}
