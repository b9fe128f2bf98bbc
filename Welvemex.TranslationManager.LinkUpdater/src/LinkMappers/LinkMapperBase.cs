/*
 * Holds the LinkResolver that every mapper shares, so subclasses can turn source content IDs into
 * target-site IDs.
 */
namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    public class LinkMapperBase
    {
        internal readonly LinkResolver linkResolver;

        public LinkMapperBase(LinkResolver linkResolver)
        {
            this.linkResolver = linkResolver;
        }

        internal LinkResolver GetLinkResolver()
        {
            return this.linkResolver;
        }
    }
}
