/*
 * Converts an InlineCode into an InlineCodeType, copying over its code type, subtype and display
 * text.
 */
using Welvemex.TranslationManager.Core.Serializers;
using Welvemex.XliffLib.Utils;

namespace Welvemex.TranslationManager.Serializers.Extensions
{
    public static class InlineCodeTypeExtensions
    {
        public static InlineCodeType ToInlineCodeType(this InlineCode inlineCode)
        {
            return new InlineCodeType(inlineCode.CodeType, inlineCode.SubType, inlineCode.DisplayText);
        }
    }
}
