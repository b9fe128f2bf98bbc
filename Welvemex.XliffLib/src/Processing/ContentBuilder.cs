/*
 * Collects source or target content so that neighbouring text never ends up as separate runs. Add
 * and AddRange route codes and text, AddText merges text into the last run, and CopyTo writes the
 * result into a library list. The static Copy makes a new instance of each item, which
 * BlankTargetMerger uses to fill a target from its source.
 */
using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Builds the content of a source or target: text next to text joins one run (CDATA when
    /// either part was CDATA), inline codes are kept as they are.
    /// </summary>
    internal class ContentBuilder
    {
        public ContentBuilder()
        {
            Items = new List<ResourceStringContent>();
        }

        public List<ResourceStringContent> Items { get; private set; }

        public void AddText(string text, bool cdata)
        {
            // Null or empty text adds nothing and leaves the last run open for merging.
            if (string.IsNullOrEmpty(text)) return;

            var last = Items.LastOrDefault();
            // Only a text run can absorb new text; after a code, text starts a new run. For
            // example, AddText("Hi ", false) followed by AddText("there", true) leaves one
            // CDataTag, "Hi there".
            if (last != null && !(last is CodeTag))
            {
                cdata = cdata || last is CDataTag;
                text = last.Text + text;
                Items.RemoveAt(Items.Count - 1);
            }

            Items.Add(cdata ? (ResourceStringContent)new CDataTag(text) : new PlainText(text));
        }

        public void Add(ResourceStringContent content)
        {
            // Codes are appended even when two follow each other; they never merge.
            if (content is CodeTag)
                Items.Add(content);
            else
                AddText(content.Text, content is CDataTag);
        }

        public void AddRange(IEnumerable<ResourceStringContent> content)
        {
            foreach (var item in content)
            {
                Add(item);
            }
        }

        /// <summary>Replaces what a source, target or code holds with the built items.</summary>
        public void CopyTo(IList<ResourceStringContent> content)
        {
            // Clearing first makes this a replacement, not an append.
            content.Clear();
            foreach (var item in Items)
            {
                content.Add(item);
            }
        }

        public static IEnumerable<ResourceStringContent> Copy(IEnumerable<ResourceStringContent> content)
        {
            // Select is lazy, so new objects are made on each enumeration of the result.
            return content.Select(Copy);
        }

        private static ResourceStringContent Copy(ResourceStringContent content)
        {
            var placeholder = content as PlaceholderTag;
            if (placeholder != null)
                return new PlaceholderTag(placeholder.Id) { DataRef = placeholder.DataRef, Disp = placeholder.Disp, Type = placeholder.Type, SubType = placeholder.SubType };

            var spanning = content as SpanningCodeTag;
            if (spanning != null)
            {
                var copy = new SpanningCodeTag(spanning.Id)
                {
                    DataRefStart = spanning.DataRefStart,
                    DataRefEnd = spanning.DataRefEnd,
                    DispStart = spanning.DispStart,
                    DispEnd = spanning.DispEnd,
                    Type = spanning.Type,
                    SubType = spanning.SubType
                };
                // The spanning code's inner content is copied recursively, so the copy shares no
                // items with the original.
                foreach (var item in Copy(spanning.Content))
                {
                    copy.Content.Add(item);
                }
                return copy;
            }

            var start = content as StartCodeTag;
            if (start != null)
                return new StartCodeTag(start.Id) { DataRef = start.DataRef, Disp = start.Disp, Type = start.Type, SubType = start.SubType };

            var end = content as EndCodeTag;
            if (end != null)
                return new EndCodeTag(end.Id) { StartRef = end.StartRef, DataRef = end.DataRef, Disp = end.Disp, Type = end.Type, SubType = end.SubType };

            // Anything else becomes plain text or CDATA carrying only its Text.
            return content is CDataTag ? (ResourceStringContent)new CDataTag(content.Text) : new PlainText(content.Text);
        }
    }
}
