namespace Welvemex.TranslationManager.Core.Models
{
    /// <summary>
    /// Controls how imported values are applied to translation items.
    /// </summary>
    public enum TranslationChangeType
    {
        /// <summary>
        /// Don't create new translation items, update exisitng ones only
        /// </summary>
        Existing = 0, 

        /// <summary>
        /// Don't update existing items, only create new ones
        /// </summary>
        Create = 1,

        /// <summary>
        /// force all translation items to the value of the import file, even if empty. 
        /// </summary>
        Force = 2
    }
}
