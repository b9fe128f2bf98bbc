using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    /// <summary>
    /// A mapper rewrites the internal links in one property editor's stored value so they point to
    /// the matching pages on the target site.
    /// </summary>
    public interface ILinkMapper
    {
        /// <summary>
        ///  friendly name
        /// </summary>
        string Name { get; }

        /// <summary>
        ///  the editor alias (what this mapper maps to)
        /// </summary>
        string[] Editors { get; }

        /// <summary>
        ///  process the value
        /// </summary>
        /// <param name="set"> translation set the values come from</param>
        /// <param name="targetSiteId"> current target site id</param>
        /// <param name="sourceValue">the value from the source property</param>
        /// <param name="targetValue">the value currently in the property (target)</param>
        /// <returns></returns>
        object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue);
    }
}
