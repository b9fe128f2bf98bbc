using System;
using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Splits HTML at its block elements (p, div, li, h1, td, ...): each stretch of text between
    /// them becomes a segment, the block tags and the white space around the text become
    /// ignorables. Inline elements (b, a, img, span, ... and the additional inline types) stay
    /// in the segment. ExecuteMerge joins a unit's segments and ignorables back into one segment.
    /// </summary>
    public class ParagraphSplitter : IProcessingStep
    {
        /// <summary>Ids of the ignorables made here; SentenceSplitter joins no further than them.</summary>
        internal const string IdPrefix = "p";

        private readonly HashSet<string> inline;

        public ParagraphSplitter() : this(new XliffProcessingOptions())
        {
        }

        public ParagraphSplitter(XliffProcessingOptions options)
        {
            inline = new HashSet<string>(HtmlTags.Inline.Concat(options.AdditionalInlineTypes.Keys), StringComparer.OrdinalIgnoreCase);
        }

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
                XliffUnits.Join(unit, r => false);
            }

            return document;
        }

        private bool IsBlock(HtmlToken token)
        {
            return token.IsTag && !inline.Contains(token.Name);
        }

        private List<Piece> Split(List<HtmlToken> tokens)
        {
            if (!tokens.Any(IsBlock)) return null;

            var pieces = new List<Piece>();
            var run = new List<HtmlToken>();
            foreach (var token in tokens)
            {
                if (IsBlock(token))
                {
                    AddRun(pieces, run);
                    run.Clear();
                    SegmentSplitting.AddIgnorable(pieces, new[] { token });
                }
                else
                {
                    run.Add(token);
                }
            }
            AddRun(pieces, run);

            return pieces.Any(p => p.IsSegment) ? pieces : null;
        }

        /// <summary>
        /// A run with text becomes a segment, its leading and trailing white space going to the
        /// ignorables beside it; a run with no text joins the ignorable.
        /// </summary>
        private void AddRun(List<Piece> pieces, List<HtmlToken> run)
        {
            var segment = new Piece(true);
            segment.Tokens.AddRange(run);
            if (!segment.HasText)
            {
                SegmentSplitting.AddIgnorable(pieces, run);
                return;
            }

            var leading = new List<HtmlToken>();
            while (IsSpace(segment.Tokens[0], true))
            {
                leading.Add(TakeSpace(segment.Tokens, 0, true));
            }

            var trailing = new List<HtmlToken>();
            while (IsSpace(segment.Tokens[segment.Tokens.Count - 1], false))
            {
                trailing.Insert(0, TakeSpace(segment.Tokens, segment.Tokens.Count - 1, false));
            }

            if (leading.Count > 0)
                SegmentSplitting.AddIgnorable(pieces, leading);
            pieces.Add(segment);
            if (trailing.Count > 0)
                SegmentSplitting.AddIgnorable(pieces, trailing);
        }

        private static bool IsSpace(HtmlToken token, bool leading)
        {
            return token.Kind == HtmlTokenKind.Text && token.Raw.Length > 0
                && char.IsWhiteSpace(leading ? token.Raw[0] : token.Raw[token.Raw.Length - 1]);
        }

        /// <summary>Takes the white space at one end of a text token, removing the token when nothing else is left of it.</summary>
        private static HtmlToken TakeSpace(List<HtmlToken> tokens, int index, bool leading)
        {
            var token = tokens[index];
            var text = leading ? token.Raw.TrimStart() : token.Raw.TrimEnd();
            var space = leading ? token.Raw.Substring(0, token.Raw.Length - text.Length) : token.Raw.Substring(text.Length);

            if (text.Length == 0)
                tokens.RemoveAt(index);
            else
                tokens[index] = HtmlToken.Text(text, token.CData);

            return HtmlToken.Text(space, token.CData);
        }
    }
}
