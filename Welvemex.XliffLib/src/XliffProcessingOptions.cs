using System.Collections.Generic;
using Welvemex.XliffLib.Utils;

namespace Welvemex.XliffLib
{
    public class XliffProcessingOptions
    {
        public XliffProcessingOptions()
        {
            AdditionalInlineTypes = new Dictionary<string, InlineCodeType>();
        }

        /// <summary>
        /// HTML elements, by name, that are kept inside a paragraph and written as inline codes of
        /// the given type, on top of the standard inline elements (b, i, a, img, span, ...).
        /// </summary>
        public IDictionary<string, InlineCodeType> AdditionalInlineTypes { get; set; }
    }
}
