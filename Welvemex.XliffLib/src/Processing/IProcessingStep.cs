using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// A step run over a whole document: ExecuteExtraction on the way out to translation,
    /// ExecuteMerge on the way back, undoing what the extraction did.
    /// </summary>
    public interface IProcessingStep
    {
        XliffDocument ExecuteExtraction(XliffDocument document);
        XliffDocument ExecuteMerge(XliffDocument document);
    }
}
