/*
 * Provides a static Saved event that TranslateConfigHelper raises after it writes the settings
 * file, so other code can react to changed settings.
 */
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Providers
{
    public class TranslationSettings
    {
        /// <summary>
        /// settings have been saved.
        /// </summary>
        public static event TranslationSettingsEventHandler Saved;

        internal static void fireSaved()
        {
            if(Saved != null)
            {
                Saved(new TranslationSettingsEventArgs());
            }
        }
    }

    public class TranslationSettingsEventArgs
    {
    }
}
