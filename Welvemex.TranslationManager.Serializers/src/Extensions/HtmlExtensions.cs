using HtmlAgilityPack;
using System.Linq;
using System;

namespace Welvemex.TranslationManager.Serializers.Extensions
{
    internal static class HtmlExtensions
    {
        //a list of inline HTML tags that when present
        //in an otherwise text-only string, we ignore.
        static string[] InlineCodes = new string[]
        {
            "cp",
            "ph",
            "pc", "sc", "ec",
            "mrk", "sm", "em"
        };

        /// <summary>
        /// is this anything like valid HTML?
        /// </summary>
        internal static bool IsHtml(this string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                var parser = new HtmlDocument();
                parser.LoadHtml(text);

                // Text is html only if at least one top-level node is neither text nor one of the
                // XLIFF inline code names.
                return !parser.DocumentNode.ChildNodes.All(n => n.IsTextOrXliff());
            }
            return false;
        }

        internal static bool IsTextOrXliff(this HtmlNode node)
        {
            // Comments and other node types are not text, so they count as html.
            if (node.NodeType == HtmlNodeType.Text) return true;
            
            return node.NodeType == HtmlNodeType.Element && InlineCodes.Contains(node.Name);

        }
    }
}
