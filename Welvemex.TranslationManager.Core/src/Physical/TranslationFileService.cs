namespace Welvemex.TranslationManager.Core.Physical
{
    /// <summary>
    /// The physical files of the add-on. Registered at startup; nothing reads files through it yet.
    /// </summary>
    public class TranslationFileService
    {
    }
}
