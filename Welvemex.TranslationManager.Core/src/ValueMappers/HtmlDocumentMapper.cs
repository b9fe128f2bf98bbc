/*
 * Splits rich-text HTML into a translation tree. The tree holds the whole markup as an "html"
 * child flagged HtmlControl, plus one child per element of each tag listed in childNodes, each
 * produced by the mapper registered for that tag's alias. GetTargetValue loads both the current
 * HTML and the translated "html" child and pairs the n-th translated element of each tag with the
 * child keyed by that number. It lets the tag's mapper rebuild that element, swaps the result into
 * the translated document and writes it out. Macro tags lose their leading "?" while parsed, so
 * XPath can select them as umbraco_macro elements, and regain it on output.
 */
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// this splits the <html> element into it's child bits. 
    /// anchor (<a>) 
    /// images (<img>) 
    /// macros (<umbraco_macro>) 
    /// </summary>
    /// <remarks>
    /// you can seriously muck this up ! 
    /// 
    /// if you are translating a tiny mce that has macros in it, make sure you are sending it the contents that it
    /// expects, otherwise the macro (embed youtube, for example, will just return blank - since it can't find any of the 
    /// </remarks>
    public class HtmlDocumentMapper : BaseValueMapper, IValueMapper, IPropertyValueMapper
    {
        public string Name => "Html Document Mapper";
        public override string[] Editors => new string[] { "Umbraco.TinyMCEv3", "Umbraco.TinyMCE", "Umbraco.Grid.rte" };

        /// <summary>
        /// Maps element names to the editor aliases whose mappers handle them. Macros and images
        /// are always present, and the constructor adds the configured tags.
        /// </summary>
        public Dictionary<string, string> childNodes = new Dictionary<string, string>
        {
            { "umbraco_macro", "Umbraco.TinyMCEv3.Macro" },
            { "img", "Umbraco.TinyMCEv3.Image" }
        };

        public HtmlDocumentMapper(IContentService contentService, IDataTypeService dataTypeService, IContentTypeService contentTypeService, ILogger logger)
            : base(contentService, dataTypeService, contentTypeService, logger)
        {
            var settings = ConfigExtension.Translate(Current.Configs);
            // Tags come from the mappers/inline/tags setting, defaulting to "a,img". Tags already
            // present keep their own alias, so with the default only "a" is added, mapped to
            // "Umbraco.TinyMCEv3.Tag".
            var values = settings.GetCoreSetting("mappers/inline/tags", "a,img");
            if (!string.IsNullOrWhiteSpace(values))
            {
                foreach (var tag in values.ToDelimitedList(",")) 
                {
                    if (!childNodes.ContainsKey(tag))
                    {
                        childNodes.Add(tag, "Umbraco.TinyMCEv3.Tag");
                    }
                }
            }
        }


        /// <summary>
        ///  use a big 'ol html document,
        ///  to split it into translation nodes
        /// </summary>
        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
            => GetSourceValue(displayName, propertyTypeAlias, string.Empty, value, culture);

        /// <summary>
        /// Returns null when the value yields no string. Otherwise it returns a value with the
        /// "html" child, even when the markup holds none of the listed tags.
        /// </summary>
        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, string path, object value, CultureInfoView culture)
        {
            var html = GetStringValue(value);
            if (html == null) return null;

            html = CleanMacroTags(html);

            var translationValue = new TranslationValue(displayName, propertyTypeAlias, path, 0);

            // grab the html as another text node. 
            translationValue.InnerValues.Add("html", new TranslationValue(displayName, "html", path.AppendPath("html"), 0)
            {
                Value = html,
                HtmlControl = true
            } );

            var doc = LoadDocument(html);

            if (doc != null)
            {
                // count is the sort order and rises only for children actually added, while
                // macroCount rises for every element, so keys follow document position. If the
                // second img yields no value, the third is still keyed
                // "3_Umbraco.TinyMCEv3.Image".
                var count = 1;
                foreach ( var node in childNodes)
                {
                    var nodeName = node.Key;
                    var childAlias = node.Value;

                    var macros = doc.SelectNodes($"//{nodeName}");
                    if (macros != null && macros.Count > 0)
                    {
                        var mapper = ValueMapperFactory.GetMapper(childAlias);
                        if (mapper != null)
                        {
                            var macroCount = 0; 
                            foreach (var macro in macros)
                            {
                                macroCount++;

                                var macroKey = $"{macroCount}_{childAlias}";
                                var macroDisplayName = $"{displayName} [{nodeName}]";

                                // Each element's outer HTML is passed to the child mapper, and all
                                // children of one tag share the path <path>/<tag>.
                                var childValue = ValueMapperFactory.GetMapperSource(macroDisplayName, childAlias, 
                                    path.AppendPath(nodeName),
                                    macro.OuterHtml, culture);
                                if (childValue != null)
                                {
                                    childValue.SortOrder = count;

                                    translationValue.InnerValues.Add(macroKey, childValue);
                                    count++; 
                                }
                               
                            }
                        }
                    }

                }
            }


            return translationValue;
        }


        public object GetTargetValue(string propertyTypeAlias, object sourceValue, TranslationValue values, 
            CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            var html = GetStringValue(sourceValue);
            if (html == null) return null;

            html = CleanMacroTags(html);


            var currentDoc = LoadDocument(html);
            if (currentDoc == null)
                return null;

            // With no children, the translated text in values.Value is handed to
            // InlineMacroHandler.CollapseMacros together with the current HTML.
            if (!values.HasChildValues())
            {
                return InlineMacroHandler.CollapseMacros(html, values.Value);
            }


            var htmlControl = values.GetInnerValue("html");
            // Without an "html" child, the parent's Value is returned as it is; if the translated
            // html will not load as a document, that raw text is returned instead.
            if (htmlControl == null) return values.Value;

            var translatedDoc = LoadDocument(htmlControl.Value);
            if (translatedDoc == null) return htmlControl.Value;

            foreach ( var node in childNodes)
            {
                var currentNodes = currentDoc.SelectNodes($"//{node.Key}");
                var translatedNodes = translatedDoc.SelectNodes($"//{node.Key}");

                if (currentNodes != null && translatedNodes != null)
                {
                    var mapper = ValueMapperFactory.GetMapper(node.Value);
                    if (mapper != null)
                    {
                        // Positions are counted separately for each tag, starting at 1, and a
                        // translated element is only processed while its number is within the
                        // count of original elements.
                        var originalNodes = currentNodes.ToList();

                        var count = 1;        
                        foreach (var translatedNode in translatedNodes.ToList())
                        {

                            var nodeKey = $"{count}_{node.Value}";
                            var innerTranslationValue = values.InnerValues.FirstOrDefault(x=>x.Key.InvariantEquals(nodeKey));

                            if (innerTranslationValue.Key != null && count <= originalNodes.Count)
                            {
                                var originalNode = originalNodes[count-1];

                                // The tag's mapper gets the translated element's markup and the
                                // child translation. Its output is parsed again, and its first
                                // top-level node replaces the element, so any further top-level
                                // nodes are dropped.
                                var targetValue = mapper.GetTargetValue(node.Key,
                                    translatedNode.OuterHtml, innerTranslationValue.Value,
                                    sourceCulture, targetCulture);


                                if (targetValue != null)
                                {
                                    // replace the node with the mapped value
                                    var nodeDoc = new HtmlDocument();
                                    nodeDoc.OptionOutputOriginalCase = true;
                                    nodeDoc.LoadHtml((string)targetValue);

                                    if (nodeDoc.DocumentNode.HasChildNodes)
                                    {
                                        translatedNode.ParentNode.ReplaceChild(nodeDoc.DocumentNode.ChildNodes[0], translatedNode);
                                    }


                                }
                            }

                            // every node uses up its number, as in GetSourceValue, so the
                            // next node still pairs with its own key.
                            count++;
                        }
                    }
                }


            }

            // Writes out the translated document with any replaced nodes, and puts the "?" back on
            // macro tags.
            return RestoreMacroTags(translatedDoc.WriteTo());
        }


        private string CleanMacroTags(string html)
        {
            // The match ignores case, so "?umbraco_macro" also becomes "UMBRACO_MACRO"; output
            // keeps the original case, so RestoreMacroTags finds the tag again.
            return html.Replace("?UMBRACO_MACRO", "UMBRACO_MACRO", System.StringComparison.InvariantCultureIgnoreCase);
        }

        private string RestoreMacroTags(string html)
        {
            // Puts "?" in front of every UMBRACO_MACRO occurrence, matched in any case.
            return html.Replace("UMBRACO_MACRO", "?UMBRACO_MACRO", System.StringComparison.InvariantCultureIgnoreCase);
        }


        /// <summary>
        ///  use htmlagility utils to make the json blob into an htmldcoumnet we can play with.
        /// </summary>
        public HtmlNode LoadDocument(string html)
        {
            // Returns the document node, or null when the markup parses to no nodes or loading
            // throws, in which case a warning is logged. Output keeps the original tag case and
            // writes empty elements in closed form.
            try
            {
                var doc = new HtmlAgilityPack.HtmlDocument();
                doc.OptionOutputOriginalCase = true;
                doc.OptionWriteEmptyNodes = true;
                doc.LoadHtml(html);

                if (doc.DocumentNode == null || doc.DocumentNode.ChildNodes.Count == 0)
                {
                    return null;
                }

                return doc.DocumentNode;
            }
            catch (System.Exception ex)
            {
                logger.Warn<HtmlDocumentMapper>("Error Loading Html Node: {0}", ex.Message);
                return null;
            }
        }
    }
}
