using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Splits segments into sentences, at a '.', '!' or '?' followed by white space, outside any
    /// tag and any open inline element; the white space becomes an ignorable. ExecuteMerge joins
    /// the segments between the ignorables that ParagraphSplitter made, whoever split them (a
    /// translation tool may split segments into sentences of its own).
    /// </summary>
    public class SentenceSplitter : IProcessingStep
    {
        private const string IdPrefix = "s";

        private static readonly Regex Boundary = new Regex(@"[.!?]+[""'\u201D\u2019)\]]*(\s+)");

        public XliffDocument ExecuteExtraction(XliffDocument document)
        {
            foreach (var unit in XliffUnits.All(document))
            {
                SegmentSplitting.Split(unit, Split, IdPrefix);
            }

            return document;
        }

        public XliffDocument ExecuteMerge(XliffDocument document)
        {
            foreach (var unit in XliffUnits.All(document))
            {
                XliffUnits.Join(unit, r => r is Ignorable && XliffUnits.IsOwnId(r.Id, ParagraphSplitter.IdPrefix));
            }

            return document;
        }

        private static List<Piece> Split(List<HtmlToken> tokens)
        {
            var lastText = tokens.FindLastIndex(t => t.Kind == HtmlTokenKind.Text && !string.IsNullOrWhiteSpace(t.Raw));
            var pieces = new List<Piece>();
            var sentence = new Piece(true);
            var depth = 0;

            for (var i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                if (token.Kind != HtmlTokenKind.Text || depth > 0)
                {
                    sentence.Tokens.Add(token);
                    if (token.Kind == HtmlTokenKind.StartTag) depth++;
                    if (token.Kind == HtmlTokenKind.EndTag && depth > 0) depth--;
                    continue;
                }

                var position = 0;
                foreach (Match match in Boundary.Matches(token.Raw))
                {
                    var space = match.Groups[1];
                    var end = space.Index + space.Length;

                    // No split where only white space or markup would follow.
                    if (i == lastText && string.IsNullOrWhiteSpace(token.Raw.Substring(end))) break;

                    sentence.Tokens.Add(HtmlToken.Text(token.Raw.Substring(position, space.Index - position), token.CData));
                    pieces.Add(sentence);
                    SegmentSplitting.AddIgnorable(pieces, new[] { HtmlToken.Text(space.Value, token.CData) });
                    sentence = new Piece(true);
                    position = end;
                }

                if (position < token.Raw.Length)
                    sentence.Tokens.Add(HtmlToken.Text(token.Raw.Substring(position), token.CData));
            }

            pieces.Add(sentence);
            return pieces.Count > 1 ? pieces : null;
        }
    }
}
