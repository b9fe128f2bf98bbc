namespace Welvemex.TranslationManager.Core.Configuration
{
    /// <summary>
    /// Handler for the settings saved event.
    /// </summary>
    public delegate void TranslationSettingsEventHandler(TranslationSettingsEventArgs e);
}
