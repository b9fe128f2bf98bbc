/*
 * Maps a content item in a source site to its translated copy in a target site. Copies are found
 * through translation relations whose parent is the source item. Each related child is placed in a
 * site of the given set, or else of the first other set whose target path covers it. The first
 * child whose site culture name equals the target site's culture name wins. Integer and Udi
 * overloads wrap this search and fall back to the original link when nothing matches.
 */
using System.Linq;

using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.LinkUpdater
{
    using Core.Models;
    using Core.Services;

    public class LinkResolver
    {
        private readonly IContentService contentService;
        private readonly IProfilingLogger logger;
        private readonly TranslationSetService setService;
        private readonly TranslationRelationService relationService;

        public LinkResolver(IContentService contentService,
            IProfilingLogger logger,
            TranslationSetService setService,
            TranslationRelationService relationService)
        {
            this.contentService = contentService;
            this.relationService = relationService;
            this.setService = setService;
            this.logger = logger;
        }

        /// <summary>
        /// Returns the target copy's ID, or linkId itself when no copy is found, so callers always
        /// get a usable ID.
        /// </summary>
        public int ResolveLink(TranslationSet set, int targetSiteId, int linkId)
        {
            var link = ResolveLinkToContentItem(set, targetSiteId, linkId);

            if (link == null)
            {
                return linkId;
            }

            return link.Id;

        }

        /// <summary>
        /// Only GuidUdi values are resolved: the source item is loaded by its GUID, its integer ID
        /// is resolved, and the copy's Udi is returned. Any other Udi kind, an unknown GUID or a
        /// missing copy returns linkId, and null gives null.
        /// </summary>
        public Umbraco.Core.Udi ResolveLink(TranslationSet set, int targetSiteId, Umbraco.Core.Udi linkId)
        {
            if (linkId == null)
                return null;

            var guidUdi = linkId as Umbraco.Core.GuidUdi;
            if(guidUdi != null)
            {
                var sourceLink = this.contentService.GetById(guidUdi.Guid);

                if(sourceLink != null)
                {
                    var link = ResolveLinkToContentItem(set, targetSiteId, sourceLink.Id);

                    if (link != null)
                    {
                        logger.Debug<LinkResolver>("Link for {id}[{path}] resolved to ({targetId}[{targetPath}])",
                            sourceLink.Id, sourceLink.Path, link.Id, link.Path);

                        return link.GetUdi();
                    }
                }
                else
                {
                    logger.Debug<LinkResolver>("Unable to find content for Udi {udi}, so link cannot be resolved", linkId);
                }
            }

            return linkId;
        }

        public IContent ResolveLinkToContentItem(TranslationSet set, int targetSiteId, int linkId)
        {
            // Relations are looked up with linkId as the parent, so only items recorded as
            // translations of it are candidates.
            var children = this.relationService.GetByParentId(linkId);

            if (children == null || !children.Any())
            {
                logger.Debug<LinkResolver>("No relations for link {id}, nothing to resolve", linkId);
                return null;
            }

            // get the target site_id.
            var targetSite = set.Sites.Where(x => x.Id == targetSiteId).FirstOrDefault();
            if (targetSite == null)
            {
                logger.Debug<LinkResolver>("TargetSite could not be found for {targetSiteId}", targetSiteId);
                return null;
            }

            // check that each child relation is ALSO in the right culture
            foreach (var relation in children)
            {
                var child = contentService.GetById(relation.ChildId);
                if (child == null)
                {
                    logger.Debug<LinkResolver>("[{linkId}] Child Relation {id} does not exist as content", linkId, relation.ChildId);
                    continue;
                }

                var childSite = setService.GetTargetSite(set, child.Path);
                if (childSite == null)
                {
                    // check the content path in other sets, to get the target if we can find it from another set.
                    var otherSets = setService.GetSetsByTargetPath(child.Path);
                    if (otherSets == null || !otherSets.Any())
                        continue;

                    childSite = setService.GetTargetSite(otherSets.FirstOrDefault(), child.Path);
                }

                if (childSite == null)
                {
                    logger.Debug<LinkResolver>("Target Site cannot be found for child item {childId} {path}", child.Id, child.Path);
                    continue;
                }

                // Culture names are compared as plain strings, and relation order decides which
                // child wins when several match.
                if (childSite.Culture.Name == targetSite.Culture.Name)
                {
                    return child;
                }
                else
                {
                    logger.Debug<LinkResolver>("The Culture of the child site {id}{culture} does not match the target for this job {culture}",
                        childSite.Id, childSite.Culture.Name, targetSite.Culture.Name);
                }
            }

            logger.Debug<LinkResolver>("All releations processed, no valid link found");
            return null;
        }
    }
}
