/*
 * Lists the kinds of inline code that serializers work with.
 */
namespace Welvemex.TranslationManager.Core.Serializers
{
    public enum InlineCodeTypes
    {
        Formatting,
        Image,
        Link,
        Other,
        Quote,
        UserInterface
    }
}
