using System.Collections.Generic;

namespace Welvemex.XliffLib.Model
{
    /// <summary>
    /// One XLIFF file: SourceIdentifier is written as the file's original attribute and read back
    /// from it.
    /// </summary>
    public class Document
    {
        public Document()
        {
            Containers = new List<PropertyContainer>();
        }

        public string SourceIdentifier { get; set; }
        public List<PropertyContainer> Containers { get; private set; }
    }
}
