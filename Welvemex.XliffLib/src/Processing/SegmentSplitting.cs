using System;
using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>A part of a split segment: a new segment, or an ignorable between segments.</summary>
    internal class Piece
    {
        public Piece(bool isSegment)
        {
            IsSegment = isSegment;
            Tokens = new List<HtmlToken>();
        }

        public bool IsSegment { get; private set; }
        public List<HtmlToken> Tokens { get; private set; }

        public bool HasText
        {
            get { return Tokens.Any(t => t.Kind == HtmlTokenKind.Text && !string.IsNullOrWhiteSpace(t.Raw)); }
        }
    }

    internal static class SegmentSplitting
    {
        /// <summary>
        /// Replaces each segment that split gives pieces for with those pieces. A segment with a
        /// target is split only when its target gives pieces of the same kinds in the same order,
        /// so source and target stay paired; otherwise it is left whole. The first new segment keeps
        /// the segment's id, the other pieces get new ids with the prefix.
        /// </summary>
        public static void Split(Unit unit, Func<List<HtmlToken>, List<Piece>> split, string prefix)
        {
            IdGenerator ids = null;
            foreach (var segment in unit.Resources.OfType<Segment>().ToList())
            {
                var sourcePieces = split(HtmlTokenizer.Tokenize(segment.Source.Text));
                if (sourcePieces == null) continue;

                List<Piece> targetPieces = null;
                if (segment.Target != null)
                {
                    targetPieces = split(HtmlTokenizer.Tokenize(segment.Target.Text));
                    if (targetPieces == null || !targetPieces.Select(p => p.IsSegment).SequenceEqual(sourcePieces.Select(p => p.IsSegment)))
                        continue;
                }

                ids = ids ?? XliffUnits.ResourceIds(unit);
                var resources = new List<ContainerResource>();
                var keepId = true;
                for (var i = 0; i < sourcePieces.Count; i++)
                {
                    ContainerResource resource;
                    if (sourcePieces[i].IsSegment)
                    {
                        resource = new Segment(keepId ? segment.Id : ids.Next(prefix));
                        keepId = false;
                    }
                    else
                    {
                        resource = new Ignorable(ids.Next(prefix));
                    }

                    resource.Source = new Source();
                    HtmlTokenizer.ToContent(sourcePieces[i].Tokens).CopyTo(resource.Source.Text);
                    if (targetPieces != null)
                    {
                        resource.Target = new Target();
                        HtmlTokenizer.ToContent(targetPieces[i].Tokens).CopyTo(resource.Target.Text);
                    }

                    resources.Add(resource);
                }

                XliffUnits.Replace(unit, segment, resources);
            }
        }

        /// <summary>Adds tokens to the last piece when it is an ignorable, or to a new ignorable.</summary>
        public static void AddIgnorable(List<Piece> pieces, IEnumerable<HtmlToken> tokens)
        {
            var last = pieces.LastOrDefault();
            if (last == null || last.IsSegment)
            {
                last = new Piece(false);
                pieces.Add(last);
            }

            last.Tokens.AddRange(tokens);
        }
    }
}
