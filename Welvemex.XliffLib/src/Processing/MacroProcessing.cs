/*
 * Replaces each macro in a segment's source or target text runs with a placeholder that shows the
 * macro's alias. The macro's exact text is stored as unit original data with prefix m. Merge
 * writes that text back as CData and removes the data. Code and data id generators are made once
 * per unit. A per-segment list pairs target placeholders with source ones by data id, so the same
 * macro gets the same code id on both sides.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Protects Umbraco macros (&lt;?UMBRACO_MACRO macroAlias="..." /&gt;, or &lt;UMBRACO_MACRO ... /&gt;
    /// as the value mappers store them) in segments: each becomes a
    /// &lt;ph&gt; showing the macro's alias, the macro itself going to the unit's original data (ids
    /// m1, m2, ...), so no later step splits it and no translator edits it. ExecuteMerge puts the
    /// macros back.
    /// </summary>
    public class MacroProcessing : IProcessingStep
    {
        /// <summary>
        /// IsOwnId accepts only m followed by digits, so merge touches only this step's data.
        /// </summary>
        private const string Prefix = "m";

        /// <summary>
        /// Matches a macro tag with or without the ?, ignoring case and skipping quoted values
        /// whole. A directly following closing tag is included after optional white space, so an
        /// opened and closed macro becomes one placeholder.
        /// </summary>
        private static readonly Regex Macro = new Regex(
            @"<\??UMBRACO_MACRO\b(?:[^>""']|""[^""]*""|'[^']*')*>(?:\s*</\??UMBRACO_MACRO>)?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Group 1 is the alias between quotes; a macro without one gets no display text.
        /// </summary>
        private static readonly Regex Alias = new Regex(@"macroAlias\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);

        public XliffDocument ExecuteExtraction(XliffDocument document)
        {
            foreach (var unit in XliffUnits.All(document))
            {
                IdGenerator codeIds = null;
                IdGenerator dataIds = null;
                foreach (var segment in unit.Resources.OfType<Segment>())
                {
                    var texts = new ResourceString[] { segment.Source, segment.Target }.Where(t => t != null);
                    // Segments with no macro outside existing codes are skipped, and codes are
                    // never searched.
                    if (!texts.SelectMany(t => t.Text).Any(c => !(c is CodeTag) && Macro.IsMatch(c.Text))) continue;

                    codeIds = codeIds ?? XliffUnits.ResourceIds(unit);
                    dataIds = dataIds ?? XliffUnits.DataIds(unit);
                    // texts lists the source before the target, so the source fills this list
                    // before the target reads it.
                    var sourceMacros = new List<KeyValuePair<string, string>>();
                    foreach (var text in texts)
                    {
                        var builder = new ContentBuilder();
                        foreach (var item in text.Text)
                        {
                            if (item is CodeTag)
                            {
                                builder.Add(item);
                                continue;
                            }

                            var position = 0;
                            foreach (Match match in Macro.Matches(item.Text))
                            {
                                // Text before the match comes first, then the placeholder. For
                                // a<?UMBRACO_MACRO macroAlias="x" />b this yields text a, a ph
                                // showing x, then text b.
                                builder.AddText(item.Text.Substring(position, match.Index - position), item is CDataTag);
                                // The same macro text gives the same data id within the unit,
                                // which is how target macros find their source.
                                var dataRef = XliffUnits.AddData(unit, dataIds, Prefix, match.Value);
                                var alias = Alias.Match(match.Value);
                                builder.Add(new PlaceholderTag(CodeId(codeIds, sourceMacros, dataRef, text is Target))
                                {
                                    DataRef = dataRef,
                                    Disp = alias.Success ? alias.Groups[1].Value : null
                                });
                                position = match.Index + match.Length;
                            }
                            // The tail after the last match, or the whole run when nothing
                            // matched.
                            builder.AddText(item.Text.Substring(position), item is CDataTag);
                        }
                        builder.CopyTo(text.Text);
                    }
                }
            }

            return document;
        }

        public XliffDocument ExecuteMerge(XliffDocument document)
        {
            foreach (var unit in XliffUnits.All(document))
            {
                var data = XliffUnits.OwnData(unit, Prefix);
                if (data.Count == 0) continue;

                foreach (var text in unit.Resources.SelectMany(r => new ResourceString[] { r.Source, r.Target }).Where(t => t != null))
                {
                    var builder = new ContentBuilder();
                    foreach (var item in text.Text)
                    {
                        var placeholder = item as PlaceholderTag;
                        // Only placeholders are restored; other codes and text pass through.
                        if (placeholder != null && placeholder.DataRef != null && data.ContainsKey(placeholder.DataRef))
                            builder.AddText(data[placeholder.DataRef], true);
                        else
                            builder.Add(item);
                    }
                    builder.CopyTo(text.Text);
                }

                XliffUnits.RemoveData(unit, Prefix);
            }

            return document;
        }

        /// <summary>A source macro gets a new id; the same macro in the target takes the source's.</summary>
        private static string CodeId(IdGenerator ids, List<KeyValuePair<string, string>> sourceMacros, string dataRef, bool isTarget)
        {
            // Each source entry is removed once used, so a repeated macro pairs its occurrences in
            // order. Every source macro, and any target macro with no source match, takes a new id
            // m1, m2, ... that skips ids already in use.
            if (isTarget)
            {
                var index = sourceMacros.FindIndex(m => m.Key == dataRef);
                if (index >= 0)
                {
                    var id = sourceMacros[index].Value;
                    sourceMacros.RemoveAt(index);
                    return id;
                }
            }

            var newId = ids.Next(Prefix);
            if (!isTarget)
                sourceMacros.Add(new KeyValuePair<string, string>(dataRef, newId));
            return newId;
        }
    }
}
