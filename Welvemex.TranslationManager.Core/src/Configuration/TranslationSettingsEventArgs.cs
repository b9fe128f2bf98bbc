/*
 * Empty payload handed to settings-saved listeners; it carries no data.
 */
namespace Welvemex.TranslationManager.Core.Configuration
{
    public class TranslationSettingsEventArgs
    {

    }
}
