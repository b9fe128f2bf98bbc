/*
 * Reads values from optional XML elements and attributes, returning the supplied default when the
 * node is null or its text doesn't parse as the requested type.
 */
using System.Xml.Linq;

using Umbraco.Core;

namespace Welvemex.TranslationManager.Core
{
    public static class XElementExtensions
    {
        public static string ValueOrDefault(this XElement node, string defaultValue)
        {
            if (node == null)
                return defaultValue;
            return node.Value;
        }

        public static bool ValueOrDefault(this XElement node, bool defaultValue)
        {
            if (node == null)
                return defaultValue;

            bool outValue;
            // bool.TryParse accepts only "true" or "false" in any case, so "1" or "yes" falls back
            // to the default.
            if (bool.TryParse(node.Value, out outValue))
                return outValue;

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

            int outValue;
            // int.TryParse rejects text such as "12.5" or numbers beyond the int range, which then
            // give the default.
            if (int.TryParse(attrib.Value, out outValue))
                return outValue;

            return defaultValue;
        }

        public static bool ValueOrDefault(this XAttribute attrib, bool defaultValue)
        {
            if (attrib == null)
                return defaultValue;

            bool outValue;
            if (bool.TryParse(attrib.Value, out outValue))
                return outValue;

            return defaultValue;
        }

        /// <summary>
        /// Uses Umbraco's TryConvertTo, so a failed conversion returns the default rather than
        /// throwing; calls with a string, int or bool default bind to the specific overloads above
        /// instead.
        /// </summary>
        public static TValue ValueOrDefault<TValue>(this XAttribute attrib, TValue defaultValue)
        {
            if (attrib == null)
                return defaultValue;

            var attempt = attrib.Value.TryConvertTo<TValue>();
            if (attempt)
                return attempt.Result;

            return defaultValue;
        }
    }
}
