using System;
using System.Collections.Generic;
using Welvemex.XliffLib.Utils;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// The HTML elements that stay inside a paragraph, those that never have an end tag, and the
    /// inline code types given to the standard ones; every other element is a block.
    /// </summary>
    internal static class HtmlTags
    {
        public static readonly HashSet<string> Inline = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "a", "abbr", "acronym", "b", "bdi", "bdo", "big", "br", "cite", "code", "del", "dfn", "em", "font",
            "i", "img", "ins", "kbd", "mark", "q", "s", "samp", "small", "span", "strike", "strong", "sub",
            "sup", "time", "tt", "u", "var", "wbr"
        };

        public static readonly HashSet<string> Void = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };

        private static readonly Dictionary<string, InlineCodeType> Types = new Dictionary<string, InlineCodeType>(StringComparer.OrdinalIgnoreCase)
        {
            { "b", new InlineCodeType("fmt", "xlf:b", null) },
            { "strong", new InlineCodeType("fmt", "xlf:b", null) },
            { "i", new InlineCodeType("fmt", "xlf:i", null) },
            { "em", new InlineCodeType("fmt", "xlf:i", null) },
            { "u", new InlineCodeType("fmt", "xlf:u", null) },
            { "br", new InlineCodeType("fmt", "xlf:lb", null) },
            { "a", new InlineCodeType("link", null, null) },
            { "img", new InlineCodeType("image", null, null) },
            { "q", new InlineCodeType("quote", null, null) }
        };

        private static readonly InlineCodeType Formatting = new InlineCodeType("fmt", null, null);

        /// <summary>The type for an element: the additional ones first, then the standard ones; null for blocks.</summary>
        public static InlineCodeType TypeOf(string name, IDictionary<string, InlineCodeType> additional)
        {
            InlineCodeType type;
            if (name == null) return null;
            if (additional.TryGetValue(name, out type) || Types.TryGetValue(name, out type)) return type;
            return Inline.Contains(name) ? Formatting : null;
        }
    }
}
