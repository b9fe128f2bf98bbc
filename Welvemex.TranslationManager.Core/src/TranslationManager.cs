/*
 * Declares a public class that has no members and no behaviour.
 */
namespace Welvemex.TranslationManager.Core
{
    public class TranslationManager
    {
    }
}
