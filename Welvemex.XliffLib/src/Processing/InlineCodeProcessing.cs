/*
 * Replaces HTML markup in segments with XLIFF inline codes, and puts it back. Extraction tokenizes
 * each segment's source and target and runs Protect over them with a stack of open elements. Each
 * tag's exact text is stored as unit original data, and code ids come from a generator shared by
 * the whole unit. The target reuses the source's code id wherever its tag has the same data. Merge
 * writes the stored tag text back as CData in place of every code whose data id has this prefix,
 * then drops that data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;
using Welvemex.XliffLib.Utils;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Takes the HTML tags out of each segment's text: an element whose start and end tags are
    /// both in the segment becomes a &lt;pc&gt; around its content, any other tag (br, img, a
    /// comment, a tag left unpaired) a &lt;ph&gt;. The tags themselves go to the unit's original
    /// data (ids d1, d2, ...), so ExecuteMerge can put them back, whatever codes a translation tool
    /// returns them as. Codes in a target take the id of the source code with the same tag.
    /// </summary>
    public class InlineCodeProcessing : IProcessingStep
    {
        private const string DataPrefix = "d";

        private readonly IDictionary<string, InlineCodeType> additionalTypes;

        public InlineCodeProcessing() : this(new XliffProcessingOptions())
        {
        }

        public InlineCodeProcessing(XliffProcessingOptions options)
        {
            // The options are copied with a case-insensitive comparer, so type lookups by tag name
            // ignore case.
            additionalTypes = new Dictionary<string, InlineCodeType>(options.AdditionalInlineTypes, StringComparer.OrdinalIgnoreCase);
        }

        public XliffDocument ExecuteExtraction(XliffDocument document)
        {
            foreach (var unit in XliffUnits.All(document))
            {
                // Made lazily once per unit and shared by all its segments, so codes and data get
                // ids unique across the unit.
                CodeIds ids = null;
                foreach (var segment in unit.Resources.OfType<Segment>())
                {
                    var sourceTokens = HtmlTokenizer.Tokenize(segment.Source.Text);
                    var targetTokens = segment.Target == null ? new List<HtmlToken>() : HtmlTokenizer.Tokenize(segment.Target.Text);
                    // A segment is left as it is when neither side has a tag or other markup;
                    // inline codes alone do not count.
                    if (!sourceTokens.Concat(targetTokens).Any(t => t.IsTag || t.Kind == HtmlTokenKind.Other)) continue;

                    ids = ids ?? new CodeIds(unit);
                    // Kept per segment: the source adds its codes here and the target consumes
                    // them, so pairing never crosses segments.
                    var sourceCodes = new List<KeyValuePair<string, string>>();
                    // The source must run before the target, because the target takes its ids from
                    // the pairs the source recorded.
                    Protect(unit, ids, sourceTokens, sourceCodes, false).CopyTo(segment.Source.Text);
                    if (segment.Target != null)
                        Protect(unit, ids, targetTokens, sourceCodes, true).CopyTo(segment.Target.Text);
                }
            }

            return document;
        }

        public XliffDocument ExecuteMerge(XliffDocument document)
        {
            foreach (var unit in XliffUnits.All(document))
            {
                var data = XliffUnits.OwnData(unit, DataPrefix);
                if (data.Count == 0) continue;

                foreach (var text in unit.Resources.SelectMany(r => new ResourceString[] { r.Source, r.Target }).Where(t => t != null))
                {
                    var builder = new ContentBuilder();
                    Restore(text.Text, data, builder);
                    builder.CopyTo(text.Text);
                }

                // Data is removed only after every text is rebuilt, because each text looks up the
                // same dictionary.
                XliffUnits.RemoveData(unit, DataPrefix);
            }

            return document;
        }

        private class CodeIds
        {
            public CodeIds(Unit unit)
            {
                Codes = XliffUnits.ResourceIds(unit);
                Data = XliffUnits.DataIds(unit);
            }

            public IdGenerator Codes { get; private set; }
            public IdGenerator Data { get; private set; }
        }

        /// <summary>
        /// An element whose start tag has been seen but whose end tag has not; its content collects
        /// separately until it closes.
        /// </summary>
        private class OpenElement
        {
            public HtmlToken Start { get; set; }
            public string Id { get; set; }
            public string DataRef { get; set; }
            public ContentBuilder Content { get; set; }
        }

        /// <summary>
        /// Turns the tags into codes. sourceCodes pairs each source code's data id with its code id:
        /// the source fills it, a target takes ids from it.
        /// </summary>
        private ContentBuilder Protect(Unit unit, CodeIds ids, List<HtmlToken> tokens, List<KeyValuePair<string, string>> sourceCodes, bool isTarget)
        {
            var root = new ContentBuilder();
            var open = new List<OpenElement>();
            // New content goes into the innermost open element, or into the root when none is
            // open.
            Func<ContentBuilder> current = () => open.Count == 0 ? root : open[open.Count - 1].Content;
            Func<string, string> data = raw => XliffUnits.AddData(unit, ids.Data, DataPrefix, raw);
            // In the source, each code gets a fresh id and is recorded with its data id. In the
            // target, the first recorded source code with the same data id gives its id and is
            // removed, so two identical tags pair in order. AddData returns the same data id for
            // the same tag text, which makes the match work. A target tag missing from the source
            // gets a fresh id.
            Func<string, string> codeId = dataRef =>
            {
                if (!isTarget)
                {
                    // Ids are plain numbers that skip any id already used in the unit by segments,
                    // ignorables or codes.
                    var id = ids.Codes.Next(string.Empty);
                    sourceCodes.Add(new KeyValuePair<string, string>(dataRef, id));
                    return id;
                }

                var index = sourceCodes.FindIndex(c => c.Key == dataRef);
                if (index < 0) return ids.Codes.Next(string.Empty);

                var sourceId = sourceCodes[index].Value;
                sourceCodes.RemoveAt(index);
                return sourceId;
            };

            foreach (var token in tokens)
            {
                switch (token.Kind)
                {
                    case HtmlTokenKind.Text:
                        current().AddText(token.Raw, token.CData);
                        break;
                    case HtmlTokenKind.Code:
                        current().Add(token.Code);
                        break;
                    case HtmlTokenKind.StartTag:
                        var dataRef = data(token.Raw);
                        open.Add(new OpenElement { Start = token, DataRef = dataRef, Id = codeId(dataRef), Content = new ContentBuilder() });
                        break;
                    case HtmlTokenKind.EndTag:
                        // The end tag closes the innermost open element with the same name; when
                        // there is none, it becomes a placeholder of its own.
                        var match = open.FindLastIndex(e => e.Start.Name == token.Name);
                        if (match < 0)
                        {
                            var endRef = data(token.Raw);
                            current().Add(Placeholder(codeId(endRef), endRef, token.Name));
                            break;
                        }

                        // Elements opened inside the match and still open are unpaired. Example:
                        // in <b><i>x</b>, <i> becomes a placeholder followed by x inside the pc
                        // for b.
                        while (open.Count - 1 > match)
                        {
                            CloseUnpaired(open, current);
                        }

                        var element = open[match];
                        // The element is removed before the Add below, so current() is its parent
                        // and the finished pc goes there.
                        open.RemoveAt(match);
                        var type = HtmlTags.TypeOf(element.Start.Name, additionalTypes);
                        var spanning = new SpanningCodeTag(element.Id)
                        {
                            DataRefStart = element.DataRef,
                            DataRefEnd = data(token.Raw),
                            Type = type == null ? null : type.Type,
                            SubType = type == null ? null : type.SubType,
                            DispStart = type == null ? null : type.DisplayText
                        };
                        element.Content.CopyTo(spanning.Content);
                        current().Add(spanning);
                        break;
                    // Empty tags and Other markup such as comments become placeholders.
                    default:
                        var placeholderRef = data(token.Raw);
                        current().Add(Placeholder(codeId(placeholderRef), placeholderRef, token.Name));
                        break;
                }
            }

            // Start tags still open at the end become placeholders, innermost first, each followed
            // by its content.
            while (open.Count > 0)
            {
                CloseUnpaired(open, current);
            }

            return root;
        }

        /// <summary>An element whose end tag is missing: its start tag becomes a placeholder before its content.</summary>
        private void CloseUnpaired(List<OpenElement> open, Func<ContentBuilder> current)
        {
            // The element is popped before adding, so its placeholder and content go to its parent
            // and the text keeps its order.
            var element = open[open.Count - 1];
            open.RemoveAt(open.Count - 1);
            current().Add(Placeholder(element.Id, element.DataRef, element.Start.Name));
            current().AddRange(element.Content.Items);
        }

        private PlaceholderTag Placeholder(string id, string dataRef, string name)
        {
            var type = HtmlTags.TypeOf(name, additionalTypes);
            return new PlaceholderTag(id)
            {
                DataRef = dataRef,
                Type = type == null ? null : type.Type,
                SubType = type == null ? null : type.SubType,
                Disp = type == null ? null : type.DisplayText
            };
        }

        /// <summary>
        /// Recurses into pc content and adds restored tags as CData text, so their markup stays
        /// literal. A spanning code counts as owned when either of its data ids is. A code with no
        /// data id, or one that is not owned, is kept as it is.
        /// </summary>
        private static void Restore(IEnumerable<ResourceStringContent> content, Dictionary<string, string> data, ContentBuilder builder)
        {
            foreach (var item in content)
            {
                var spanning = item as SpanningCodeTag;
                if (spanning != null && (Owned(spanning.DataRefStart, data) || Owned(spanning.DataRefEnd, data)))
                {
                    builder.AddText(Original(spanning.DataRefStart, data), true);
                    Restore(spanning.Content, data, builder);
                    builder.AddText(Original(spanning.DataRefEnd, data), true);
                }
                else if (Owned(DataRef(item), data))
                {
                    builder.AddText(data[DataRef(item)], true);
                }
                else
                {
                    builder.Add(item);
                }
            }
        }

        private static string DataRef(ResourceStringContent item)
        {
            // Start and end codes restore like placeholders, each to the tag text of its own data
            // id.
            if (item is PlaceholderTag) return ((PlaceholderTag)item).DataRef;
            if (item is StartCodeTag) return ((StartCodeTag)item).DataRef;
            if (item is EndCodeTag) return ((EndCodeTag)item).DataRef;
            return null;
        }

        private static bool Owned(string dataRef, Dictionary<string, string> data)
        {
            return dataRef != null && data.ContainsKey(dataRef);
        }

        private static string Original(string dataRef, Dictionary<string, string> data)
        {
            return Owned(dataRef, data) ? data[dataRef] : null;
        }
    }
}
