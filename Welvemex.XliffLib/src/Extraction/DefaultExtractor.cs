using System.Collections.Generic;
using Localization.Xliff.OM.Core;
using Welvemex.XliffLib.Model;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// Writes the bundle as SimpleExtractor does, then protects macros, splits HTML into paragraphs
    /// and turns the remaining tags into inline codes. DefaultMerger undoes all of it.
    /// </summary>
    public class DefaultExtractor : SimpleExtractor
    {
        public override XliffDocument Extract(Bundle bundle, string sourceLanguage, string targetLanguage)
        {
            return Extract(bundle, sourceLanguage, targetLanguage, new XliffProcessingOptions());
        }

        public XliffDocument Extract(Bundle bundle, string sourceLanguage, string targetLanguage, XliffProcessingOptions options)
        {
            var document = base.Extract(bundle, sourceLanguage, targetLanguage);

            var steps = new List<IProcessingStep>
            {
                new MacroProcessing(),
                new ParagraphSplitter(options),
                new InlineCodeProcessing(options)
            };

            foreach (var step in steps)
            {
                document = step.ExecuteExtraction(document);
            }

            return document;
        }
    }
}
