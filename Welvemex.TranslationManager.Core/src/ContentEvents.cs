/*
 * Keeps translation nodes in step with Umbraco content by handling the content service's save,
 * trash and move events, but only while the core "autoTranslate" setting (default true) is on. The
 * Saving handler works on content that already has an id: it flags a rename, has the node service
 * create translation nodes of type Existing, and queues their ids in the static savingNodes map
 * under the content id. The Saved handler creates nodes for new content, or takes that content's
 * queue and stamps each queued node with the saved version. Trashing deletes the translation nodes
 * of each trashed item. Each InitializeEvents call attaches the handlers again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Services;
using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core
{
    /// <summary>
    /// Instances hold only the logger, so queued node ids are shared by handlers attached from any
    /// instance.
    /// </summary>
    class ContentEvents
    {
        /// <summary>
        /// Shared by all instances. The Saving handler fills it with translation node ids, by
        /// content id, and the Saved handler empties the ids of the node it saved.
        /// </summary>
        static ConcurrentDictionary<int, ConcurrentQueue<int>> savingNodes = new ConcurrentDictionary<int, ConcurrentQueue<int>>();

        internal ILogger _logger;

        public ContentEvents(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The content service events are static, so calling this twice runs every handler twice
        /// per event.
        /// </summary>
        public void InitializeEvents()
        {
            ContentService.Saved += ContentService_Saved;
            ContentService.Saving += ContentService_Saving;
            ContentService.Trashed += ContentService_Trashed;
            ContentService.Moved += ContentService_Moved;
        }

        void ContentService_Moved(IContentService sender, MoveEventArgs<IContent> e)
        {
            if (!TranslateConfigHelper.GetCoreAttribSetting("autoTranslate", true)) {
                return;
            } 

            foreach (var moveinfo in e.MoveInfoCollection)
            {
            }
        }

        /// <summary>
        /// Each entry in MoveInfoCollection is one trashed item, and the node service removes the
        /// translation nodes tied to it.
        /// </summary>
        void ContentService_Trashed(IContentService sender, MoveEventArgs<IContent> e)
        {
            if (!TranslateConfigHelper.GetCoreAttribSetting("autoTranslate", true)) {
                return;
            }

            foreach (var moveinfo in e.MoveInfoCollection)
            {
                TranslationManagerContext.Current.NodeService.DeleteNodes(moveinfo.Entity);
            }
        }

        void ContentService_Saving(IContentService sender, SaveEventArgs<IContent> e)
        {
            // Setting autoTranslate to false in config skips the handler; a missing setting counts
            // as true.
            if (!TranslateConfigHelper.GetCoreAttribSetting("autoTranslate", true)) {
                return;
            }

            foreach (var node in e.SavedEntities)
            {
                // New items have no stored copy to compare against. Their translation nodes are
                // created in the Saved handler instead. Before the save only a new item has no id.
                if (node.HasIdentity)
                {
                    bool renamed = false;

                    // The stored copy is read before this save is written, so its Name is still
                    // the old one; InvariantEquals means "Home" to "HOME" is not a rename.
                    var orgNode = sender.GetById(node.Id);
                    if (orgNode != null &&
                        ! orgNode.Name.InvariantEquals(node.Name))
                    {
                        renamed = true;
                    }

                    // A null result queues nothing, so Saved has no ids to stamp for this content.
                    var newNodes = TranslationManagerContext.Current.NodeService.CreateTranslationNodes(node, TranslationChangeType.Existing, renamed);
                    if (newNodes != null)
                    {
                        foreach (var nodeid in newNodes.Select(x => x.Id))
                        {
                            // The first id for a content id creates its queue, and further saves
                            // before Saved append to the same queue.
                            savingNodes.GetOrAdd(node.Id, x => new ConcurrentQueue<int>()).Enqueue(nodeid);
                        }
                    }

                }
            }
        }

        void ContentService_Saved(IContentService sender, SaveEventArgs<IContent> e)
        {
            if (!TranslateConfigHelper.GetCoreAttribSetting("autoTranslate", true)) return;

            foreach (var node in e.SavedEntities)
            {
                _logger.Debug<ContentEvents>("Saved Fired");

                // New content had no queue built in Saving, so its translation nodes are created
                // here with the Create type and renamed set to true.
                if (node.IsNewEntity())
                {
                    TranslationManagerContext.Current.NodeService.CreateTranslationNodes(node, TranslationChangeType.Create, true);
                }
                else
                {

                    _logger.Debug<ContentEvents>("Updating Content versions [{0} Queued]", () => savingNodes.Values.Sum(x => x.Count));

                    int nodeToSave;
                    ConcurrentQueue<int> queued;
                    // Drains only the ids queued for this node. Each id is stamped against it.
                    savingNodes.TryRemove(node.Id, out queued);
                    // When nothing was queued for this content, TryRemove leaves queued null and
                    // the loop does not run.
                    while (queued != null && queued.TryDequeue(out nodeToSave))
                    {
                        TranslationManagerContext.Current.NodeService.StampContentVersion(nodeToSave, node);
                    }
                }
            }
        }
    }
}
