using System.Linq;
using System.Text.RegularExpressions;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// Macros in rich text (&lt;?UMBRACO_MACRO ... /&gt;) carry parameters that translation must
    /// not change: they can be swapped for numbered placeholders on the way out, and on the way
    /// back the source's macros are put in place of the target's, by position.
    /// </summary>
    public static class InlineMacroHandler
    {
        private static readonly Regex macroTag = new Regex(@"<\?UMBRACO_MACRO\b[^>]*>(\s*</\?UMBRACO_MACRO>)?",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex placeholder = new Regex(@"<umbraco_macro index=""(\d+)""\s*/>",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// With protect set, each macro becomes &lt;umbraco_macro index="n" /&gt;, numbered from 1;
        /// otherwise the value is returned as it is.
        /// </summary>
        public static string ExpandMacros(string value, bool protect)
        {
            if (string.IsNullOrEmpty(value) || !protect) return value;

            var index = 0;
            return macroTag.Replace(value, m => $"<umbraco_macro index=\"{++index}\" />");
        }

        /// <summary>
        /// Placeholders in the target take the source macro of their number; macros left in the
        /// target take the source macro in the same position. Anything without a match is kept.
        /// </summary>
        public static string CollapseMacros(string source, string target)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target)) return target;

            var sourceMacros = macroTag.Matches(source).Cast<Match>().Select(x => x.Value).ToList();
            if (sourceMacros.Count == 0) return target;

            var result = placeholder.Replace(target, m =>
            {
                var index = int.Parse(m.Groups[1].Value);
                return index <= sourceMacros.Count ? sourceMacros[index - 1] : m.Value;
            });

            var position = 0;
            return macroTag.Replace(result, m => position < sourceMacros.Count ? sourceMacros[position++] : m.Value);
        }
    }
}
