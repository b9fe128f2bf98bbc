using System;

namespace Welvemex.XliffLib.Utils
{
    /// <summary>
    /// How an HTML element is written as an inline code: the XLIFF 2.0 type (fmt, image, link,
    /// other, quote or ui), subType and display text.
    /// </summary>
    public class InlineCodeType
    {
        /// <summary>
        /// codeType is an enum value named Formatting, Image, Link, Other, Quote or UserInterface;
        /// it is read by name, so the caller's own enum can be passed.
        /// </summary>
        public InlineCodeType(Enum codeType, string subType, string displayText)
            : this(ToXliffType(codeType), subType, displayText)
        {
        }

        internal InlineCodeType(string type, string subType, string displayText)
        {
            Type = type;
            SubType = subType;
            DisplayText = displayText;
        }

        public string Type { get; private set; }
        public string SubType { get; private set; }
        public string DisplayText { get; private set; }

        private static string ToXliffType(Enum codeType)
        {
            switch (codeType.ToString())
            {
                case "Formatting":
                    return "fmt";
                case "Image":
                    return "image";
                case "Link":
                    return "link";
                case "Quote":
                    return "quote";
                case "UserInterface":
                    return "ui";
                default:
                    return "other";
            }
        }
    }
}
