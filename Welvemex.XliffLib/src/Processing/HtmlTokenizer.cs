/*
 * Splits each run of source or target content into a flat list of tokens: text between markup
 * matches, and one token per match. Inline codes already in the content pass through whole as Code
 * tokens. ToContent turns a token list back into content, so callers can tokenize, rearrange the
 * tokens and rebuild the content. Raw keeps each piece's exact text, and the CData flag carries
 * over so rebuilt text lands in the same kind of run.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    internal enum HtmlTokenKind
    {
        Text,
        StartTag,
        EndTag,
        EmptyTag,
        Other,
        Code
    }

    /// <summary>
    /// A piece of a source or target: text, an HTML tag (Name in lower case), a comment or other
    /// markup, or an inline code already in the content. CData tells the run it came from.
    /// </summary>
    internal class HtmlToken
    {
        public HtmlTokenKind Kind { get; set; }
        public string Name { get; set; }
        public string Raw { get; set; }
        public bool CData { get; set; }
        public ResourceStringContent Code { get; set; }

        /// <summary>
        /// Only real tags count; comments, declarations and processing instructions are Other.
        /// </summary>
        public bool IsTag
        {
            get { return Kind == HtmlTokenKind.StartTag || Kind == HtmlTokenKind.EndTag || Kind == HtmlTokenKind.EmptyTag; }
        }

        public static HtmlToken Text(string text, bool cdata)
        {
            return new HtmlToken { Kind = HtmlTokenKind.Text, Raw = text, CData = cdata };
        }
    }

    internal static class HtmlTokenizer
    {
        /// <summary>
        /// There are three alternatives: a comment, markup starting with &lt;! or &lt;?, and a
        /// start or end tag, where group 1 is the slash and group 2 the name. Quoted attribute
        /// values are skipped whole, so a &gt; inside quotes does not end the match.
        /// </summary>
        private static readonly Regex Markup = new Regex(
            @"<!--[\s\S]*?-->|<[!?](?:[^>""']|""[^""]*""|'[^']*')*>|<(/?)([A-Za-z][A-Za-z0-9:_-]*)(?:[^>""']|""[^""]*""|'[^']*')*>");

        public static bool ContainsMarkup(string text)
        {
            return Markup.IsMatch(text);
        }

        public static List<HtmlToken> Tokenize(IEnumerable<ResourceStringContent> content)
        {
            var tokens = new List<HtmlToken>();
            foreach (var item in content)
            {
                // Existing codes are never searched for markup and stay one token each.
                if (item is CodeTag)
                {
                    tokens.Add(new HtmlToken { Kind = HtmlTokenKind.Code, Code = item });
                    continue;
                }

                var cdata = item is CDataTag;
                var position = 0;
                foreach (Match match in Markup.Matches(item.Text))
                {
                    // Text before each match becomes its own token and adjacent matches leave
                    // none, e.g. "a<b>c" gives Text a, StartTag b, Text c.
                    if (match.Index > position)
                        tokens.Add(HtmlToken.Text(item.Text.Substring(position, match.Index - position), cdata));

                    tokens.Add(ToToken(match, cdata));
                    position = match.Index + match.Length;
                }

                if (position < item.Text.Length)
                    tokens.Add(HtmlToken.Text(item.Text.Substring(position), cdata));
            }

            return tokens;
        }

        public static ContentBuilder ToContent(IEnumerable<HtmlToken> tokens)
        {
            var builder = new ContentBuilder();
            foreach (var token in tokens)
            {
                if (token.Kind == HtmlTokenKind.Code)
                    builder.Add(token.Code);
                else
                    builder.AddText(token.Raw, token.CData);
            }

            return builder;
        }

        private static HtmlToken ToToken(Match match, bool cdata)
        {
            var token = new HtmlToken { Kind = HtmlTokenKind.Other, Raw = match.Value, CData = cdata };
            // Group 2 fails for comments and for <! or <? markup, which stay Other with no name;
            // "<p/>" or a name in HtmlTags.Void gives EmptyTag.
            if (match.Groups[2].Success)
            {
                token.Name = match.Groups[2].Value.ToLowerInvariant();
                if (match.Groups[1].Value == "/")
                    token.Kind = HtmlTokenKind.EndTag;
                else if (match.Value.EndsWith("/>") || HtmlTags.Void.Contains(token.Name))
                    token.Kind = HtmlTokenKind.EmptyTag;
                else
                    token.Kind = HtmlTokenKind.StartTag;
            }

            return token;
        }
    }
}
