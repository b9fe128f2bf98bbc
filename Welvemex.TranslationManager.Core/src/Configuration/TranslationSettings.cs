using Umbraco.Web;

using Umbraco.Core;
using Umbraco.Core.IO;
using Umbraco.Core.Composing;
using System.Resources;

namespace Welvemex.TranslationManager.Core.Configuration
{
    /// <summary>
    /// Class that handles Translation / IO to the config file
    /// </summary>
    public class TranslationSettings
    {
        /// <summary>
        /// Occurs when settings are saved.
        /// </summary>
        public static event TranslationSettingsEventHandler Saved;

        /// <summary>
        /// Called when settings are saved, to inform any listeners that the file has been updated. 
        /// </summary>
        internal static void fireSaved()
        {
            // A listener that throws stops later listeners and the caller.
            Saved?.Invoke(new TranslationSettingsEventArgs());
         }


    }
}
