/*
 * Builds and reads compound ids of the form "id|name". The part before the first pipe is the id,
 * and matching compares only that part, ignoring case.
 */
using System;

namespace Welvemex.TranslationManager.Serializers.Extensions
{
    public static class StringExtensions
    {
        public static string ExtractId(this string value)
        {
            if (value.IndexOf('|') == -1)
                return value;

            // Cuts at the first pipe only, so "7|a|b" gives "7"; a value without a pipe comes back
            // whole.
            return value.Substring(0, value.IndexOf('|'));
        }

        public static string AppendToId(this string value, string name)
        {
            return value + '|' + name;
        }
        public static string AppendToId(this int id, string name)
        {
            return String.Format("{0}|{1}", id, name);
        }

        public static bool IdMatches(this string groupName, string tabName)
        {
            return groupName.Equals(tabName.ExtractId(), StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IdMatches(this int groupName, string tabName)
        {
            return groupName.ToString().Equals(tabName.ExtractId(), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
