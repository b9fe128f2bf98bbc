using Localization.Xliff.OM.Core;
using Welvemex.XliffLib.Model;

namespace Welvemex.XliffLib
{
    /// <summary>Reads a translated XLIFF 2.0 document back into a bundle.</summary>
    public abstract class Merger
    {
        public abstract Bundle Merge(XliffDocument document);
    }
}
