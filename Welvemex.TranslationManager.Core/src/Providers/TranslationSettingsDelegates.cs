/*
 * Declares the callback type used to raise translation settings events.
 */
namespace Welvemex.TranslationManager.Core.Providers
{
	public delegate void TranslationSettingsEventHandler(TranslationSettingsEventArgs e);
}
