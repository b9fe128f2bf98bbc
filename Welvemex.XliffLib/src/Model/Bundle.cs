using System.Collections.Generic;

namespace Welvemex.XliffLib.Model
{
    /// <summary>
    /// Content to translate, independent of XLIFF: one Document for each file. Extractors turn a
    /// bundle into an XLIFF document; mergers turn a translated one back into a bundle.
    /// </summary>
    public class Bundle
    {
        public Bundle()
        {
            Documents = new List<Document>();
        }

        public List<Document> Documents { get; private set; }
    }
}
