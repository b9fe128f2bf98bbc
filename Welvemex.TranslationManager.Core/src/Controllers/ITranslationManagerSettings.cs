/*
 * Settings contract exposing a settable display name and view path.
 */
namespace Welvemex.TranslationManager.Core.Controllers
{
    public interface ITranslationManagerSettings
    {
        string Name { get; set; }
        string View { get; set; }

    }
}
