/*
 * Hooks Umbraco content save events to create translation nodes automatically while the
 * autoTranslate setting is on. For existing content, Saving creates nodes before the save and
 * queues their ids under the content id in a static dictionary. Saved then drains that queue and
 * stamps each node with the item as saved, so Saving must come before Saved for the same item. New
 * content has no id during Saving, so its nodes are made in Saved instead, with the name included.
 * Saves whose only change comes from sorting are skipped in both events, and a failure on one item
 * is logged as a warning without stopping the rest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;

using Umbraco.Core.Composing;
using Umbraco.Core.Events;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Services;
using Umbraco.Core.Services.Implement;

namespace Welvemex.TranslationManager.Core
{
    public class ContentEventComponent : IComponent
    {
        /// <summary>
        /// Creates translation nodes from content and sets content versions on them; supplied
        /// through the constructor.
        /// </summary>
        private TranslationNodeService nodeService;
        private ILogger logger;

        /// <summary>
        /// Static and shared by every save. Ids queued during Saving wait here, by content id, until
        /// the Saved event for that item drains them.
        /// </summary>
        static ConcurrentDictionary<int, ConcurrentQueue<int>> savingNodes = new System.Collections.Concurrent.ConcurrentDictionary<int, ConcurrentQueue<int>>();

        List<int> movedItems = new List<int>();

        public ContentEventComponent(
            TranslationNodeService nodeService,
            ILogger logger)
        {
            this.nodeService = nodeService;
            this.logger = logger;
        }

        /// <summary>
        /// Subscribes to static ContentService events, so these handlers fire for content saves
        /// from anywhere in the application, not just for one service instance.
        /// </summary>
        public void Initialize()
        {
            ContentService.Moved += ContentService_Moved;
            ContentService.Trashed += ContentService_Trashed;
            ContentService.Saving += ContentService_Saving;
            ContentService.Saved += ContentService_Saved;
        }

        /// <summary>
        ///  track moved items 
        /// </summary>
        private void ContentService_Moved(IContentService sender, MoveEventArgs<IContent> e)
        {
        }

        private void ContentService_Trashed(IContentService sender, MoveEventArgs<IContent> e)
        {
            foreach (MoveEventInfo<IContent> info in e.MoveInfoCollection)
            {
            }
        }

        /// <summary>
        /// Runs before the save is written, while IsDirty and GetDirtyProperties still show the
        /// pending changes; only items that already have an id are handled here.
        /// </summary>
        private void ContentService_Saving(IContentService sender, ContentSavingEventArgs e)
        {
            if (!IsAutoTranslate()) return;

            foreach(IContent item in e.SavedEntities)
            {
                if (item.IsDirty())
                {
                    // work out what has changed 
                    try
                    {
                        // Reordering children dirties SortOrder on each sibling, and skipping
                        // those saves stops a sort from creating translation nodes.
                        if (IsBecauseOfSortOperation(item.GetDirtyProperties())) continue;
                        // New items are handled in Saved instead, because the Id has been assigned
                        // by then. The were-dirty flags are not set yet here, so an item with no Id
                        // is the new one.
                        if (!item.HasIdentity) continue;

                        // Passed as the second creation option, so the node creation knows whether
                        // the name changed as well as the properties.
                        bool changeIsName = item.IsPropertyDirty("Name");

                        var options = new NodeCreationOptions(
                                TranslationChangeType.Create, changeIsName, NodeStatus.Open);

                        logger.Debug<ContentEventComponent>("Creating Translation Node For Existing Content: {0} [NameChange = {1}]", item.Name, changeIsName);
                        var nodes = nodeService.CreateNodes(item, options);

                        // When CreateNodes returns null nothing is queued, and Saved later finds
                        // no queue for this item and stamps nothing.
                        if(nodes != null)
                        {
                            logger.Debug<ContentEventComponent>("Queing {0} TranslationNode ids, for version stamping", nodes.Count());
                            foreach(var id in nodes.Select(x => x.Id))
                            {
                                // GetOrAdd keeps one queue per content id, so ids from several
                                // Saving passes for the same item pile up until Saved drains them.
                                // Example: nodes 41 and 42 made for content 1050 leave
                                // savingNodes[1050] holding 41 then 42.
                                savingNodes.GetOrAdd(item.Id, x => new ConcurrentQueue<int>()).Enqueue(id);
                            }
                        }
                    } catch (Exception ex)
                    {
                        logger.Warn<ContentEventComponent>(ex, "Error getting changes for content {name}", item.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the autoTranslate core attribute on every call, passing true as the default, so
        /// switching it to false stops both handlers without re-registering anything.
        /// </summary>
        bool IsAutoTranslate()
        {
            return Current.Configs.Translate().GetCoreAttribSetting("autoTranslate", true);
        }

        /// <summary>
        /// Only meaningful in Saved: the Id having been dirty during the save means the item was
        /// just inserted and given its id.
        /// </summary>
        bool IsNewItem(IContent item)
        {
            return item.WasPropertyDirty("Id");
        }

        /// <summary>
        /// Exactly two dirty properties, one of them SortOrder, count as a sort. Example: SortOrder
        /// plus one other property returns true; SortOrder with two others, or SortOrder alone,
        /// returns false. Null returns false.
        /// </summary>
        bool IsBecauseOfSortOperation(IEnumerable<string> dirtyProperties)
        {
            if (dirtyProperties == null) return false;
            if (dirtyProperties.Count() == 2 && dirtyProperties.Contains("SortOrder"))
                return true;
            return false;
        }

        /// <summary>
        /// Runs after the save, when WasDirty and GetWereDirtyProperties report what changed and
        /// new items already have their Id.
        /// </summary>
        private void ContentService_Saved(IContentService sender, ContentSavedEventArgs e)
        {
            if (!IsAutoTranslate()) return;
        
            foreach(IContent item in e.SavedEntities)
            {
                if (item.WasDirty())
                {
                    try
                    {
                        if (IsBecauseOfSortOperation(item.GetWereDirtyProperties())) continue;
                        if (IsNewItem(item))
                        {
                            logger.Debug<ContentEventComponent>("Creating Translation Node For New Content {0}", item.Name);
                            // New items get their nodes only here, with the name always included;
                            // nothing is queued for them, so no version stamping follows.
                            nodeService.CreateNodes(item, new NodeCreationOptions
                            {
                                ChangeType = TranslationChangeType.Create,
                                IncludeNameChange = true,
                                DefaultNodeStatus = NodeStatus.Open
                            });                                
                        }
                        else
                        {
                            int nodeId;
                            ConcurrentQueue<int> queued;
                            // Only the ids queued for this item are drained, so each gets the
                            // version of the item it was made for.
                            savingNodes.TryRemove(item.Id, out queued);
                            while(queued != null && queued.TryDequeue(out nodeId))
                            {
                                logger.Debug<ContentEventComponent>("Setting Content Version on TranslationNode {0}", nodeId);
                                // Called after the save, so each node is stamped with the item in
                                // its saved state.
                                nodeService.SetContentVersion(nodeId, item);
                            }                                
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn<ContentEventComponent>(ex, "Error getting changes for content {name}", item.Name);
                    }
                }
            }
        }

        public void Terminate()
        {
        }
    }
}
