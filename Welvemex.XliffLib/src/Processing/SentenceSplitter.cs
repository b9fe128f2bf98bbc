using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// A merge step: ExecuteMerge joins the segments between the ignorables that ParagraphSplitter
    /// made, whoever split them (a translation tool may split segments into sentences of its own).
    /// It is only used in merge lists, so its extraction leaves the document as it is.
    /// </summary>
    public class SentenceSplitter : IProcessingStep
    {
        public XliffDocument ExecuteExtraction(XliffDocument document)
        {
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
    }
}
