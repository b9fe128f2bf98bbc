/*
 * Static entry points that fetch the LinkMapperCollection from the Umbraco service container on
 * every call and forward to it. They serve code that has no injected collection. As with the
 * collection, UpdateLinks returns null when no mapper matches the alias.
 */
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;
using Umbraco.Core.Composing;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    public static class LinkMapperFactory
    {
        /// <summary>
        ///  gets a link mapping for a given editor.
        /// </summary>
        /// <param name="editorAlias"></param>
        /// <returns></returns>
        public static ILinkMapper GetMapper(string editorAlias)
        {
            return Current.Factory.GetInstance<LinkMapperCollection>().GetMapper(editorAlias);
        }

        public static object UpdateLinks(string editorAlias, TranslationSet set, int targetSiteId, object source, object target)
        {
            return Current.Factory.GetInstance<LinkMapperCollection>().UpdateLinks(editorAlias, set, targetSiteId, source, target);
        }
    }
}
