/*
 * Hooks link rewriting to the translation job service's partial approval event. Initialize
 * subscribes the handler to the static event. Each raised event passes its job, nodes, publish
 * flag and user to the updater, as long as the links/pickers core setting is on; that setting
 * falls back to true.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;

using Welvemex.TranslationManager.Core;
using Welvemex.TranslationManager.Core.Services;
using Umbraco.Core.Models;
using System.Collections.Generic;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.LinkUpdater
{
    public class LinkUpdaterComponent : IComponent
    {
        private readonly ILogger logger;
        private readonly LinkUpdater linkUpdater;

        public LinkUpdaterComponent(LinkUpdater linkUpdater,ILogger logger)
        {
            this.linkUpdater = linkUpdater;
            this.logger = logger;
        }

        public void Initialize()
        {
            this.logger.Debug<LinkUpdaterComponent>("Registering For Job Approval Events");
            TranslationJobService.PartialApproved += TranslationJobService_PartialApproved;
        }

        private void TranslationJobService_PartialApproved(TranslationPartialEventArgs e)
        {
            this.UpdateLinks(e.Job, e.Nodes, e.Publish, e.UserId);
        }

        void UpdateLinks(TranslationJob job, IEnumerable<TranslationNode> nodes, bool publish, int userId)
        {
            if (job == null)
                return;

            if (!Current.Configs.Translate().GetCoreSetting("links/pickers", true))
                return;

            // Any exception is logged as a warning and swallowed, so a failed link update does not
            // reach the code that raised the approval event.
            try
            {
                this.linkUpdater.UpdateLinks(job, nodes, publish, userId);
            }
            catch(System.Exception ex)
            {
                this.logger.Warn<LinkUpdaterComponent>("Failed to update all the links: {0}", ex.ToString());
            }
        }
        public void Terminate()
        {
        }
    }
}
