/*
 * Runs link rewriting over the nodes of an approved translation job. For each node, the target and
 * source content items are loaded and the target's site is found in the job's translation set.
 * ProcessLinks then passes every shared property through the mapper for its property editor. The
 * target is saved, or saved and published, only when something changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Umbraco.Core.Services;
using Umbraco.Core;
using Umbraco.Core.Logging;

using Welvemex.TranslationManager.Core;

namespace Welvemex.TranslationManager.LinkUpdater
{
    using Core.Models;
    using Core.Services;
    using Umbraco.Core.Models;

    /// <summary>
    /// Pushes Updated content over content when it is updated from the translation manger. 
    /// </summary>
    public class LinkUpdater
    {
        private readonly TranslationSetService setService;
        private readonly IContentService contentService;
        private readonly Umbraco.Core.Logging.ILogger logger;

        public LinkUpdater(IContentService contentService, TranslationSetService setService, ILogger logger)
        {

            this.setService = setService;
            this.contentService = contentService;
            this.logger = logger;
        }


        public void UpdateLinks(TranslationJob job, IEnumerable<TranslationNode> nodes, bool publish, int userId)
        {
            if (job == null)
                return;


            // get the set etc for to find the langauge 
            var set = this.setService.GetByKey(job.SetKey);
            if (set == null)
                return;

            foreach (var node in nodes)
            {
                // Nodes whose target or source content cannot be loaded are skipped without
                // logging.
                var target = contentService.GetById(node.TargetNodeId);
                if (target != null)
                {
                    // The site may be null when the target path is outside the set, and
                    // ProcessLinks then returns without changes.
                    var site = this.setService.GetTargetSite(set, target.Path);

                    if (target != null)
                    {
                        var source = contentService.GetById(node.MasterNodeId);
                        if (source != null)
                        {

                            this.ProcessLinks(set, site, source, target, publish, userId);
                        }
                    }
                }
            }
        }

        public void ProcessLinks(TranslationSet set, TranslationSetSite site, IContent source, IContent target,
            bool publish, int userId)
        {
            if (set == null || site == null || source == null || target == null)
                return;


            // Only if the item is in the same culture as the source (i.e no invariance content)
            // do we use the site culture from above
            // otherwise we fetch culture from the properties we iterate.
            bool sameLanguage = source.Id == target.Id;

            var properties = source.Properties.ToList();
            // The culture is the site culture only when source and target are the same item;
            // otherwise null is passed to the value getters and setters.
            var culture = sameLanguage ? site.Culture.Name : null;

            foreach (var property in properties)
            {
                // Properties present on the source but not the target, or with no editor alias,
                // are skipped.
                if (!target.HasProperty(property.Alias))
                    continue;

                var propertyEditor = property.PropertyType.PropertyEditorAlias;
                if (string.IsNullOrEmpty(propertyEditor))
                    continue;

                var targetProperty = target.Properties.FirstOrDefault(x => x.Alias == property.Alias);
                if (targetProperty != null)
                {
                    // Failures are caught per property, so a property that cannot be mapped is
                    // only logged as a warning and does not stop the others.
                    try
                    {
                        var sourceValue = property.GetValue(culture);
                        var targetValue = targetProperty.GetValue(culture);

                        var mapped = LinkMappers.LinkMapperFactory.UpdateLinks(propertyEditor, set, site.Id,
                                sourceValue, targetValue);

                        // A null from the factory leaves the target property unchanged.
                        if (mapped != null)
                        {
                            target.SetValue(property.Alias, mapped, culture);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logger.Warn<LinkUpdater>("Error mapping link {0}-{1} [{2}]", target.Name, propertyEditor, ex.Message);
                    }
                }
            }

            // Checking dirty state avoids a save when no mapper changed a value.
            if (target.IsDirty())
            {
                this.logger.Debug<LinkUpdater>("Target Content has Changed. Saving");
                // Save the changes.
                if (!publish)
                {

                    // The last argument turns off content service events for a plain save, while
                    // the publish branch raises them.
                    contentService.Save(target, userId, false);
                }
                else
                {
                    contentService.SaveAndPublish(target, culture, userId, true);
                }
            }

        }
    }
}
