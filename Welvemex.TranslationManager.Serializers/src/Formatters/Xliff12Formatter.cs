/*
 * Prepares XLIFF 1.2 documents for translation and restores them afterwards. SplitXliff decodes
 * escaped markup in each unit, breaks units whose source holds block-level HTML into nested groups
 * of one unit per element, and can also wrap every remaining tag in bpt/ept pairs. MergeXliff
 * reverses this: groups whose id ends in "-split" are folded back into a single unit by rebuilding
 * tags from each child's resname and extradata, then bpt/ept markup in source and target is turned
 * back into real HTML. Both change the given document in place and return it; StripEmptyGroups,
 * AddBlankTargets and StripCData are separate clean-up steps around serialization.
 */
using HtmlAgilityPack;
using Welvemex.TranslationManager.Serializers.Extensions;
using Welvemex.XliffLib.Xliff12.NuModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using Regex = System.Text.RegularExpressions.Regex;
using System.Security;

namespace Welvemex.TranslationManager.Serializers.Formatters
{
    public class Xliff12Formatter
    {
        /// <summary>
        /// Inline elements that do not on their own justify splitting a unit; a fragment whose
        /// top-level elements all appear in this list stays one unit.
        /// </summary>
        private static string[] doNotSplit = new string[] { "b", "strong", "i", "em", "u", "br", "a", "img" };

        /// <summary>
        /// Only CR and LF are trimmed when deciding whether a node is blank; IsNullOrWhiteSpace
        /// then also treats spaces and tabs as blank.
        /// </summary>
        private static char[] trimChars = new char[] { '\n', '\r' };

        /// <summary>
        /// These tags get a CRLF right after their open tag when units are merged back;
        /// postBreakTags get one after their close tag.
        /// </summary>
        private static string[] preBreakTags = new string[] { "div", "ul", "table" };
        private static string[] postBreakTags = new string[] { "p", "div", "ul", "li", "table", "tr", "td", "h1", "h2", "h3", "h4", "h5", "h6" };

        /// <summary>
        /// Order matters for each top-level group. Sanitizing first turns escaped markup such as
        /// "&amp;lt;p&amp;gt;" into real tags so the split can see it, and encoding runs last so it
        /// reaches the leaf units the split created. Only source values are encoded.
        /// </summary>
        public Xliff12Document SplitXliff(Xliff12Document document, bool encode)
        {
            foreach (XliffFile file in document.Files)
            {
                for (var i = 0; i < file.Body.Groups.Count; i++)
                {
                    SanitizeUnitHtmlValues(file.Body.Groups[i]);

                    file.Body.Groups[i] = SplitGroup(file.Body.Groups[i]);

                    if (encode)
                    {
                        EncodeUnit(file.Body.Groups[i]);
                    }
                }
            }

            return document;
        }

        /// <summary>
        /// Walks nested groups recursively and replaces each trans-unit that splits into a group,
        /// keeping its position in Resources; units that don't split stay as they are.
        /// </summary>
        private Group SplitGroup(Group group)
        {
            if (HasResources(group))
            {
                for (var i = 0; i < group.Resources.Count; i++)
                {
                    if (group.Resources[i] is Group unitGroup)
                    {
                        group.Resources[i] = SplitGroup(unitGroup);
                        continue;
                    }

                    if (group.Resources[i] is TransUnit unitTrans)
                    {
                        if (SplitUnit(unitTrans) is Group splitGroup)
                        {
                            group.Resources[i] = splitGroup;
                        }
                    }
                }
            }

            return group;
        }

        private BaseUnit SplitUnit(TransUnit unit)
        {
            // A unit splits only when two things hold: IsHtml finds a top-level node that is
            // neither text nor an inline code element, and there is a top-level element outside
            // doNotSplit. So "<b>Hi</b> there" is left alone.
            if (!ContainsHtmlValue(unit) || !CanSplitHtml(unit.Source.Value))
            {
                return unit;
            }

            // One counter is shared by the whole recursion, so every piece of this unit gets a
            // distinct numeric suffix, starting at 1.
            var xliffId = new XliffEncodingId();

            // The empty name marks the top level, which yields a group with id "<unitId>-split",
            // the marker CheckGroup looks for when merging.
            return SplitUnit(unit.Id, string.Empty, unit.Source.Value, "", xliffId);
        }

        private BaseUnit SplitUnit(string unitId, string name, string html, string extraData, XliffEncodingId id)
        {
            // Leaf case: a fragment with nothing to split becomes a single html unit. For a child
            // named "p" of unit "u", the id is "u-N" and the resname "x-html-p", which is how
            // GetTagName later recovers the tag.
            if (!CanSplitHtml(html))
            {
                return new TransUnit
                {
                    Id = string.IsNullOrWhiteSpace(name) ? unitId : unitId + "-" + id.GetNextId(),
                    Resname = string.IsNullOrWhiteSpace(name) ? null : $"x-html-{name}",
                    Datatype = "html",
                    Extradata = extraData,
                    Source = new ValueGroup(html)
                };
            }

            var hDocument = new HtmlDocument();
            hDocument.LoadHtml(html);

            // Each remaining top-level node becomes one child. Elements recurse with their tag
            // name, inner HTML and attributes, and text nodes come through under the name "#text".
            var nodes = SplitByTags(hDocument.DocumentNode.ChildNodes);

            // Nested groups get the next counter suffix just like leaf units, so only the
            // outermost group carries "-split"; inner groups are rebuilt through GetMergedValue
            // when their parent is merged.
            var retValue = new Group()
            {
                Id = string.IsNullOrWhiteSpace(name) ? $"{unitId}-split" : unitId + "-" + id.GetNextId(),
                Resname = string.IsNullOrWhiteSpace(name) ? null : $"x-html-{name}",
                Extradata = extraData,
                Resources = new List<BaseUnit>()
            };

            foreach (var node in nodes)
            {
                var unit = SplitUnit(unitId, node.Name, node.InnerHtml, GetExtraData(node), id);
                if (unit != null)
                {
                    retValue.Resources.Add(unit);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Serializes attributes as name="value" pairs joined by '|', e.g. class="a" and id="b"
        /// give class="a"|id="b"; MakeOpenTag splits them back on '|'. Returns null when the node
        /// has no attributes.
        /// </summary>
        private string GetExtraData(HtmlNode node)
        {
            if (node.HasAttributes)
            {
                return string.Join("|", node.Attributes.Select(x => x.Name + "=\"" + x.Value + "\""));
            }

            return null;
        }

        /// <summary>
        /// If any top-level node is a splittable element, every non-comment node is kept, including
        /// the text and inline elements between blocks. Otherwise the inline elements are dropped
        /// and only text nodes are kept. In both cases, nodes that are blank after trimming are
        /// removed.
        /// </summary>
        public List<HtmlNode> SplitByTags(HtmlNodeCollection nodes)
        {
            List<HtmlNode> splitNodes = new List<HtmlNode>();

            if (nodes.Any(x => !doNotSplit.Contains(x.Name) && x.NodeType == HtmlNodeType.Element))
            {
                // we have some elements that aren't to to be ignored
                splitNodes = nodes.Where(x => x.NodeType != HtmlNodeType.Comment).ToList();
            }
            else
            {
                splitNodes = nodes
                    .Where(x => !string.IsNullOrWhiteSpace(x.OuterHtml.Trim(trimChars))
                            && (!doNotSplit.Contains(x.Name) || x.NodeType == HtmlNodeType.Text)
                            && x.NodeType != HtmlNodeType.Comment)
                    .ToList();
            }

            return splitNodes.Where(x => !string.IsNullOrWhiteSpace(x.OuterHtml.Trim(trimChars))).ToList();
        }

        /// <summary>
        /// Merging runs before decoding so the rebuilt units, whose source and target still hold
        /// bpt/ept markup from the split pieces, are decoded as whole strings.
        /// </summary>
        public Xliff12Document MergeXliff(Xliff12Document xliff)
        {
            foreach (XliffFile file in xliff.Files)
            {
                for (var i = 0; i < file.Body.Groups.Count; i++)
                {
                    file.Body.Groups[i] = CheckGroup(file.Body.Groups[i]);
                    DecodeUnit(file.Body.Groups[i]);
                }
            }

            return xliff;
        }

        /// <summary>
        /// Only child groups whose id ends in "-split" are merged; other child groups are searched
        /// recursively, and the group passed in is never merged itself.
        /// </summary>
        public Group CheckGroup(Group group)
        {
            for (var i = 0; i < group.Resources.Count; i++)
            {
                if (group.Resources[i] is Group unitGroup)
                {
                    if (unitGroup.Id.EndsWith("-split", StringComparison.OrdinalIgnoreCase))
                    {
                        group.Resources[i] = MergeSplitGroup(unitGroup);
                        continue;
                    }

                    group.Resources[i] = CheckGroup(unitGroup);
                }
            }
            return group;
        }

        /// <summary>
        /// Cutting at the last '-' drops the "-split" suffix, so "u-split" restores the id "u". The
        /// merged unit carries both the joined source and the joined target.
        /// </summary>
        public TransUnit MergeSplitGroup(Group group)
        {
            TransUnit unit = new TransUnit
            {
                Id = group.Id.Substring(0, group.Id.LastIndexOf('-')),
                Resname = "html",
                Datatype = "html"
            };

            var mergeValue = GetMergedValue(group);
            var src = mergeValue.Item1;
            var target = mergeValue.Item2;

            unit.Source = new ValueGroup(src);
            unit.Target = new ValueGroup(target);

            return unit;
        }

        /// <summary>
        /// Rebuilds a group's HTML: the group's own tag, taken from its resname and extradata,
        /// wraps its children's output in order, and source and target are built side by side. The
        /// top-level split group has a null resname, so it adds no wrapper tag.
        /// </summary>
        private (string, string) GetMergedValue(Group group)
        {
            var groupName = GetTagName(group);

            var src = MakeOpenTag(groupName, group.Extradata) + PreTagBreak(groupName);
            var trg = MakeOpenTag(groupName, group.Extradata) + PreTagBreak(groupName);

            foreach (var item in group.Resources)
            {
                if (item is Group childGroup)
                {
                    var r = GetMergedValue(childGroup);
                    src += r.Item1;
                    trg += r.Item2;
                    continue;
                }

                if (item is TransUnit childUnit)
                {
                    var (csrc, ctrg) = GetMergedValue(childUnit);
                    src += csrc;
                    trg += ctrg;
                    continue;
                }
            }

            src += MakeCloseTag(groupName) + PostTagBreak(groupName);
            trg += MakeCloseTag(groupName) + PostTagBreak(groupName);

            return (src, trg);
        }

        /// <summary>
        /// A missing source or target adds an empty string. A leaf p unit with target "Hola" yields
        /// "&lt;p&gt;Hola&lt;/p&gt;" plus CRLF; one without a target yields "&lt;p&gt;&lt;/p&gt;"
        /// plus CRLF.
        /// </summary>
        private (string, string) GetMergedValue(TransUnit unit)
        {
            var tagName = GetTagName(unit);

            var src = MakeOpenTag(tagName, unit.Extradata) + PreTagBreak(tagName);
            var trg = MakeOpenTag(tagName, unit.Extradata) + PreTagBreak(tagName);

            src += unit.Source?.Value ?? string.Empty;
            trg += unit.Target?.Value ?? string.Empty;

            src += MakeCloseTag(tagName) + PostTagBreak(tagName);
            trg += MakeCloseTag(tagName) + PostTagBreak(tagName);

            return (src, trg);
        }

        private string GetTagName(BaseUnit unit)
        {
            if (string.IsNullOrWhiteSpace(unit.Resname))
            {
                return string.Empty;
            }

            // Takes the text after the last '-', so "x-html-p" gives "p". Text pieces have the
            // resname "x-html-#text"; the leading '#' makes them return empty, so their text is
            // emitted without a tag.
            var tag = unit.Resname.Substring(unit.Resname.LastIndexOf('-') + 1);

            if (tag.StartsWith("#"))
            {
                return string.Empty;
            }

            return tag;
        }

        private string MakeOpenTag(string tag, string attributes)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                return string.Empty;
            }

            string retValue = $"<{tag}";

            // Pairs are re-joined with spaces, turning class="a"|id="b" into <p class="a" id="b">.
            if (!string.IsNullOrWhiteSpace(attributes))
            {
                var values = attributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length > 0)
                {
                    retValue += $" {string.Join(" ", values)}";
                }
            }

            retValue += ">";

            return retValue;
        }

        private string MakeCloseTag(string tag)
        {
            // Void elements such as br and img have no close tag.
            if (!string.IsNullOrWhiteSpace(tag) && !HtmlNode.IsEmptyElement(tag))
            {
                return $"</{tag}>";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns only the direct child groups, or an empty sequence when there are no resources.
        /// </summary>
        private IEnumerable<Group> GetGroups(Group group)
        {
            if (!HasResources(group))
            {
                return Enumerable.Empty<Group>();
            }

            return group.Resources.Where(x => x is Group).Cast<Group>();
        }

        private bool HasResources(Group group)
        {
            return group.Resources != null && group.Resources.Any();
        }

        /// <summary>
        /// IsHtml is true only when some top-level node is neither text nor an inline code element
        /// such as ph or mrk, so plain text with inline codes is not treated as HTML.
        /// </summary>
        private bool ContainsHtmlValue(TransUnit u)
        {
            return !string.IsNullOrWhiteSpace(u.Source?.Value) && u.Source.Value.IsHtml();
        }

        /// <summary>
        /// Checks only top-level nodes: "&lt;p&gt;a&lt;/p&gt;" can split, while
        /// "&lt;b&gt;a&lt;/b&gt;" and plain text cannot.
        /// </summary>
        private bool CanSplitHtml(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            return doc.DocumentNode.ChildNodes.Any(x => !doNotSplit.Contains(x.Name) && x.NodeType == HtmlNodeType.Element);
        }

        private string PreTagBreak(string tag)
        {
            if (preBreakTags.Contains(tag))
            {
                return "\r\n";
            }
            return string.Empty;
        }

        private string PostTagBreak(string tag)
        {
            if (postBreakTags.Contains(tag))
            {
                return "\r\n";
            }

            return string.Empty;
        }

        /// <summary>
        /// Recursively replaces each source value with its bpt/ept-encoded form; targets are left
        /// as they are.
        /// </summary>
        private void EncodeUnit(BaseUnit unit)
        {
            switch (unit)
            {
                case TransUnit uu:

                    if (uu.Source?.Value != null)
                    {
                        uu.Source.Value = EncodeHtmlString(uu.Source.Value);
                    }
                    return;

                case Group gg:

                    if (gg.Resources != null)
                    {
                        foreach (var item in gg.Resources)
                        {
                            EncodeUnit(item);
                        }
                    }
                    return;
            }
        }

        /// <summary>
        /// A fresh counter per call means ids restart at 1 for each unit's source.
        /// </summary>
        public string EncodeHtmlString(string htmlString)
        {
            var hDocument = new HtmlDocument();
            hDocument.LoadHtml(htmlString);


            return EncodeHtmlNodes(hDocument.DocumentNode.ChildNodes, new XliffEncodingId());
        }

        /// <summary>
        /// Ids come from a counter shared through the recursion, and each element keeps its own id
        /// in a local, so its ept matches its bpt even after nested elements took later ids. For
        /// "&lt;b&gt;x&lt;i&gt;y&lt;/i&gt;&lt;/b&gt;", b gets 1 and i gets 2, giving bpt 1, x, bpt
        /// 2, y, ept 2, ept 1.
        /// </summary>
        private string EncodeHtmlNodes(HtmlNodeCollection nodes, XliffEncodingId encodingId)
        {
            var ret = "";

            var currentId = encodingId.GetCurrentId();

            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].NodeType == HtmlNodeType.Element)
                {
                    currentId = encodingId.GetNextId();
                    ret += OpenHtmlNode(nodes[i], currentId);
                }

                if (nodes[i].HasChildNodes)
                {
                    ret += EncodeHtmlNodes(nodes[i].ChildNodes, encodingId);
                }
                else
                {
                    // Leaf nodes emit their escaped inner HTML: a text node gives its text, and a
                    // childless element such as br gives nothing.
                    ret += EncodeNode(nodes[i]);
                }

                if (nodes[i].NodeType == HtmlNodeType.Element)
                {
                    ret += CloseHtmlNode(nodes[i], currentId);
                }

            }

            return ret;
        }

        /// <summary>
        /// The original open tag, attributes included, is rebuilt and XML-escaped inside the bpt,
        /// so &lt;a href="x"&gt; becomes &amp;lt;a href=&amp;quot;x&amp;quot;&amp;gt;.
        /// </summary>
        private string OpenHtmlNode(HtmlNode node, string id)
        {
            var retValue = $"<{node.Name}";

            if (node.HasAttributes)
            {
                foreach (var attribute in node.Attributes)
                {
                    retValue += $" {attribute.Name}=\"{attribute.Value}\"";
                }
            }

            retValue += ">";

            return $"<bpt id=\"{id}\">{SecurityElement.Escape(retValue)}</bpt>";
        }

        private string CloseHtmlNode(HtmlNode node, string id)
        {
            // Void elements such as br and img have no close tag for the ept to carry.
            if (HtmlNode.IsEmptyElement(node.Name))
            {
                return $"<ept id=\"{id}\"></ept>";
            }
            return $"<ept id=\"{id}\">&lt;/{node.Name}&gt;</ept>";
        }

        private string EncodeNode(HtmlNode node)
        {
            // Escaping already-encoded text doubles its ampersands; this turns "&amp;amp;" back to
            // a single level.
            return SecurityElement.Escape(node.InnerHtml).Replace("&amp;amp;", "&amp;");
        }

        /// <summary>
        /// Decodes both target and source of every unit in the tree.
        /// </summary>
        private void DecodeUnit(BaseUnit unit)
        {
            switch (unit)
            {
                case TransUnit uu:
                    if (uu.Target?.Value != null)
                    {
                        uu.Target.Value = DecodeHtmlString(uu.Target.Value);
                    }

                    if (uu.Source?.Value != null)
                    {
                        uu.Source.Value = DecodeHtmlString(uu.Source.Value);
                    }
                    return;

                case Group gg:
                    if (gg.Resources != null)
                    {
                        foreach (var item in gg.Resources)
                        {
                            DecodeUnit(item);
                        }
                    }
                    return;
            }
        }

        public string DecodeHtmlString(string htmlString)
        {
            var hDocument = new HtmlDocument();
            hDocument.LoadHtml(htmlString);

            return DecodeNodes(hDocument.DocumentNode.ChildNodes);
        }

        /// <summary>
        /// Only element and text nodes are emitted; comments and other node types are dropped from
        /// the result.
        /// </summary>
        private string DecodeNodes(HtmlNodeCollection nodes)
        {
            var ret = "";

            foreach (var node in nodes)
            {
                switch (node.NodeType)
                {
                    case HtmlNodeType.Element:
                        ret += DecodeSingleNode(node);
                        break;
                    case HtmlNodeType.Text:
                        ret += DecodeString(node.InnerHtml, false);
                        break;
                }
            }
            return ret;
        }

        private string DecodeSingleNode(HtmlNode node)
        {
            // Inside bpt/ept the escaped original tag is unescaped to real markup; other elements
            // pass through as they are, unless they hold bpt/ept, as the tags that a merge wraps
            // around encoded units do: those keep their tag and have their content decoded.
            if (new string[] { "bpt", "ept" }.Contains(node.Name, StringComparer.OrdinalIgnoreCase))
            {
                return DecodeString(node.InnerHtml, true);
            }
            if (node.Descendants().Any(x => x.Name == "bpt" || x.Name == "ept"))
            {
                node.InnerHtml = DecodeNodes(node.ChildNodes);
            }
            return node.OuterHtml;
        }

        /// <summary>
        /// With encodeAmp, any '&amp;' left bare after decoding is re-escaped, while an '&amp;'
        /// followed by word characters and ';' is kept. For example, bpt content "a=1&amp;amp;b=2"
        /// decodes to "a=1&amp;b=2" and then gets "&amp;amp;" back. Text nodes pass false and get
        /// fully decoded text.
        /// </summary>
        public string DecodeString(string html, bool encodeAmp)
        {
            var result = HttpUtility.HtmlDecode(html);
            if (encodeAmp)
            {
                return Regex.Replace(result, @"(&(?!\w+;))", @"&amp;");
            }
            return result;
        }

        /// <summary>
        /// Serializes the document, removes the CDATA start and end markers as plain text, and
        /// returns a new stream positioned at its start. The first stream is disposed here; the
        /// returned one is the caller's to dispose.
        /// </summary>
        public MemoryStream StripCData(Xliff12Document xliff)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(Xliff12Document));
                serializer.Serialize(stream, xliff);

                stream.Seek(0, SeekOrigin.Begin);
                var text = new StreamReader(stream).ReadToEnd();
                // Only the markers are removed; the content between them stays as written.
                text = text.Replace("<![CDATA[", "").Replace("]]>", "");
                var cleanStream = new MemoryStream();
                var writer = new StreamWriter(cleanStream);
                writer.Write(text);
                writer.Flush();
                cleanStream.Seek(0, SeekOrigin.Begin);
                return cleanStream;
            }
        }

        /// <summary>
        /// Walks top-level groups backwards so RemoveAt does not skip the next entry; HasTransUnits
        /// also prunes empty nested groups as it checks.
        /// </summary>
        public Xliff12Document StripEmptyGroups(Xliff12Document xliff)
        {
            foreach (XliffFile file in xliff.Files)
            {
                for (var i = file.Body.Groups.Count - 1; i >= 0; i--)
                {
                    if (!HasTransUnits(file.Body.Groups[i]))
                    {
                        file.Body.Groups.RemoveAt(i);
                    }
                }
            }
            return xliff;
        }

        /// <summary>
        /// A group with a direct trans-unit returns true at once, and its child groups are not
        /// pruned. Otherwise child groups are checked from the end and each empty one is removed;
        /// the result is true if any child group kept a unit. A group with null or empty resources
        /// is false.
        /// </summary>
        private bool HasTransUnits(Group group)
        {
            if (group.Resources == null)
            {
                return false;
            }

            if (group.Resources.Any(x => x is TransUnit))
            {
                return true;
            }

            bool retValue = false;

            for (var i = group.Resources.Count - 1; i >= 0; i--)
            {
                if (group.Resources[i] is Group unit)
                {
                    if (HasTransUnits(unit))
                    {
                        retValue = true;
                    }
                    else
                    {
                        group.Resources.RemoveAt(i);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Gives every unit that has a source but no target an empty target, through all nested
        /// groups; existing targets are untouched.
        /// </summary>
        public void AddBlankTargets(Xliff12Document xliff)
        {
            foreach (var file in xliff.Files)
            {
                foreach (var group in file.Body.Groups)
                {
                    AddBlankTargets(group);
                }
            }
        }

        private void AddBlankTargets(Group group)
        {
            foreach (var unit in group.Resources)
            {
                switch (unit)
                {
                    case TransUnit uu:
                        AddBlankTargets(uu);
                        break;
                    case Group gg:
                        AddBlankTargets(gg);
                        break;
                }
            }
        }

        private void AddBlankTargets(TransUnit unit)
        {
            if (unit.Source != null && unit.Target == null)
            {
                unit.Target = new ValueGroup(string.Empty);
            }
        }

        /// <summary>
        /// Runs over the whole tree, so both source and target of every unit are sanitized before
        /// splitting.
        /// </summary>
        private void SanitizeUnitHtmlValues(BaseUnit unit)
        {
            switch (unit)
            {
                case TransUnit uu:
                    if (uu.Target?.Value != null)
                    {
                        uu.Target.Value = GetSanitizedHtmlValue(uu.Target.Value);
                    }

                    if (uu.Source?.Value != null)
                    {
                        uu.Source.Value = GetSanitizedHtmlValue(uu.Source.Value);
                    }

                    return;

                case Group gg:

                    if (gg.Resources != null)
                    {
                        foreach (var item in gg.Resources)
                        {
                            SanitizeUnitHtmlValues(item);
                        }
                    }
                    return;
            }
        }

        /// <summary>
        /// Only values containing "&amp;lt;" are HTML-decoded, and only once, e.g.
        /// "&amp;lt;p&amp;gt;Hi&amp;lt;/p&amp;gt;" becomes "&lt;p&gt;Hi&lt;/p&gt;". Values without
        /// it are returned unchanged, entities and all.
        /// </summary>
        private string GetSanitizedHtmlValue(string value)
        {
            if (value.Contains("&lt;"))
            {
                var newValue = HttpUtility.HtmlDecode(value);

                var hDocument = new HtmlDocument();
                hDocument.LoadHtml(newValue);

                return newValue;
            }

            return value;
        }
    }

    /// <summary>
    /// Sequential id source for split pieces and for bpt/ept pairs, starting at 1.
    /// </summary>
    class XliffEncodingId
    {
        int _id;

        public XliffEncodingId()
        {
            this._id = 1;
        }

        /// <summary>
        /// Post-increment: returns the current value and then advances, so the first call gives "1"
        /// and the next "2".
        /// </summary>
        public string GetNextId()
        {
            return this._id++.ToString();
        }

        /// <summary>
        /// Returns the value that the next GetNextId call will hand out, without advancing.
        /// </summary>
        public string GetCurrentId()
        {
            return _id.ToString();
        }
    }
}
