using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Models.Membership;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;
using Umbraco.Web;

namespace Welvemex.TranslationManager.Core.Services
{
    /// <summary>
    /// Inherits keyed storage from TranslationServiceKeyBase; the overrides here add property
    /// persistence and content lookups on top of base Save, Get, GetAll and Delete, so callers that
    /// want only the stored node row use GetBare or GetAllBare.
    /// </summary>
    public class TranslationNodeService : TranslationServiceKeyBase<TranslationNode>
    {
        /// <summary>
        /// Node row repository, queried directly for the status, culture, sibling, job and master
        /// lookups the base class does not offer.
        /// </summary>
        protected readonly ITranslationNodeRepository nodeRepository;
        /// <summary>
        /// Properties are stored apart from nodes and linked by the node Key rather than its Id,
        /// which is why saving and deleting properties go through NodeKey.
        /// </summary>
        protected readonly ITranslationPropertyRepository propertyRepository;

        /// <summary>
        /// Resolves sets by id or content path and picks the target site for a content path.
        /// </summary>
        protected readonly TranslationSetService setService;
        /// <summary>
        /// Relations as used here have the master as parent and the translated copy as child.
        /// </summary>
        protected readonly TranslationRelationService relationService;
        /// <summary>
        /// Builds property value trees from content and writes translated values back into content.
        /// </summary>
        private readonly TranslationPropertyService propertyService;

        protected readonly IEntityService entityService;
        protected readonly IContentService contentService;
        protected readonly IContentTypeService contentTypeService;
        protected readonly ILocalizationService localizationService;

        /// <summary>
        /// Used to load users and read their permissions on target content paths.
        /// </summary>
        protected readonly IUserService userService;

        /// <summary>
        /// include nodes with no properties - true by default.
        /// </summary>
        private Boolean IncludeEmptyNodes;

        #region Dictionary

        /// <summary>
        /// Process a dictionary item, and create all the needed jobs.
        /// </summary>
        /// <param name="item">The dictionary item to translate</param>
        /// <param name="setId">The id of the Set</param>
        /// <param name="options">Node creation options</param>
        /// <param name="sites">sites to include </param>
        /// <returns></returns>
        public IEnumerable<TranslationNode> CreateDictionaryNodes(
            IDictionaryItem item,
            NodeCreationOptions options,
            int setId,
            SiteDetail[] sites)
        {
            // An unknown set id is reported as an ArgumentNullException on setId.
            var set = setService.Get(setId);
            if (set == null)
            {
                throw new ArgumentNullException(nameof(setId));
            }

            // GetIncludedSites narrows the set's sites to the requested site details; one node is
            // made per remaining site.
            var includeSites = set.GetIncludedSites(sites);
            return CreateDictionaryNode(set, item, options, includeSites);
        }

        /// <summary>
        /// Creates and saves one dictionary node per site; with no sites the result is empty and
        /// nothing is saved. Source text is read in the set culture and target text in each site's
        /// culture.
        /// </summary>
        public IEnumerable<TranslationNode> CreateDictionaryNode(
            TranslationSet set,
            IDictionaryItem item,
            NodeCreationOptions options,
            IEnumerable<TranslationSetSite> sites)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            var nodeList = new List<TranslationNode>();

            foreach (var site in sites)
            {
                nodeList.Add(CreateDictionaryItem(item, set.Culture, site.Culture, set.Key, options.DefaultNodeStatus));
            }

            return nodeList;
        }

        /// <summary>
        /// Builds a node with one group named after the item key holding one property whose Source
        /// and Target are full value trees of the item and its descendants, then saves it with
        /// properties. Master and target ids are both the dictionary item id, since one item holds
        /// every culture, and Culture is the target culture.
        /// </summary>
        private TranslationNode CreateDictionaryItem(
            IDictionaryItem item,
            CultureInfoView source,
            CultureInfoView target,
            Guid setKey,
            NodeStatus nodeStatus)
        {
            var node = new TranslationNode
            {
                MasterNodeName = $"Dictionary Item: {item.ItemKey}",
                TargetNodeName = $"Dictionary Item: {item.ItemKey}",
                MasterNodeId = item.Id,
                TargetNodeId = item.Id,
                IsDictionary = true,
                SetKey = setKey,
                Culture = target,
                Groups = new List<TranslationPropertyGroup>(),
                ContentVersionId = 0,
                Status = nodeStatus
            };

            // Group name and property alias are both the item key;
            // SetDictionaryValueFromTranslation later finds the item again by this alias.
            var group = new TranslationPropertyGroup(item.ItemKey);
            var property = new TranslationProperty()
            {
                Alias = item.ItemKey,
                Group = group.Name,
                NodeKey = node.Key
            };

            // Both trees start from the same path and keys, so source and target values line up
            // key for key for TranslateBlanks and IsTranslated.
            property.Source = CreateDictionaryValue(item, source, "Dictionary");
            property.Target = CreateDictionaryValue(item, target, "Dictionary");
            group.Properties.Add(property);

            node.Groups.Add(group);

            // Saved with properties, so the returned node carries the stored property ids.
            return Save(node);
        }

        /// <summary>
        /// Recursively builds the value tree: a 'Dictionary.Item' root at level 0, with one
        /// 'Umbraco.Textbox' inner value keyed by the item's Guid holding this culture's text, plus
        /// one inner value per child item keyed by the child's Guid. Example: item A with child B
        /// gives A{A.Key: text, B.Key: B{B.Key: text}}.
        /// </summary>
        private TranslationValue CreateDictionaryValue(IDictionaryItem item, CultureInfoView culture, string path)
        {
            var mypath = path.AppendPath(item.ItemKey);

            var value = new TranslationValue(item.ItemKey, "Dictionary.Item", mypath, 0);
            // Translations are matched by culture name such as 'en-GB'; a culture with no
            // translation still gets a leaf with an empty string so the target slot exists.
            var orgValue = item.Translations.FirstOrDefault(x => x.Language.CultureInfo.Name == culture.Name);
            if (orgValue != null)
            {
                value.InnerValues.Add($"{item.Key}", new TranslationValue(item.ItemKey, "Umbraco.Textbox", mypath.AppendPath("value"), 1) { Value = orgValue.Value });
            }
            else
            {
                value.InnerValues.Add($"{item.Key}", new TranslationValue(item.ItemKey, "Umbraco.Textbox", mypath.AppendPath("value"), 1) { Value = string.Empty });
            }

            // Children are fetched level by level, so a deep tree costs one localization service
            // call per item.
            var children = localizationService.GetDictionaryItemChildren(item.Key);
            if (children.Any())
            {
                foreach (var child in children)
                {
                    var cValue = CreateDictionaryValue(child, culture, mypath);
                    if (cValue != null)
                    {
                        value.InnerValues.Add(child.Key.ToString(), cValue);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Writes the node's target trees into Umbraco dictionary items for one culture and returns
        /// how many existing translations were updated. Each property alias must still name a
        /// dictionary item; otherwise a KeyNotFoundException stops the loop, while items already
        /// processed stay saved.
        /// </summary>
        public Attempt<Int32> SetDictionaryValueFromTranslation(TranslationNode node, CultureInfoView culture)
        {
            int count = 0;
            foreach (var group in node.Groups)
            {
                foreach (var property in group.Properties)
                {
                    // The alias is the item key stored when the node was built.
                    var dictItem = this.localizationService.GetDictionaryItemByKey(property.Alias);
                    if (dictItem != null)
                    {
                        // Starts from the target root; its 'Dictionary.Item' type is skipped, so
                        // the work happens in its inner values.
                        count += this.SetDictionaryValue(dictItem.Key.ToString(), property.Target, culture);
                    }
                    else
                    {
                        throw new KeyNotFoundException(property.Alias ?? "");
                    }
                }
            }

            return Attempt<int>.Succeed(count);
        }

        // translation Manager just has a target Value
        // - each child is a 'Dictionary' (so just there to show relationship heiarchy)
        // - it's children are 'Dictionary.Item'
        // - 'Dictionary.Item' has a one child property with the translation value. ('Umbraco.Textbox')
        //
        // when Umbraco saves a dictionary item - it has many translations per culture.
        private Int32 SetDictionaryValue(string key, TranslationValue value, CultureInfoView culture)
        {
            // Recursion over a value tree: 'Dictionary.Item' values only carry structure, any
            // other value is a text leaf keyed by the Guid of its item. Trace for A{A.Key: 'Hi',
            // B.Key: B{B.Key: 'Yo'}}: root skipped, leaf A.Key updates A, B skipped, its leaf
            // B.Key updates B, giving 2 when both already had translations.
            int count = 0;
            if (value.EditorAlias != "Dictionary.Item")
            {
                // crap - the TranslationManager has lost the id! -lovely.
                var dictItem = this.localizationService.GetDictionaryItemById(Guid.Parse(key));
                if (dictItem == null)
                {
                    // An item that no longer exists is skipped and the call returns without
                    // visiting child values.
                    return count;
                }

                var activeTranslation = dictItem.Translations.FirstOrDefault(x => x.Language.CultureInfo.Name == culture.Name);
                if (activeTranslation != null)
                {
                    this.logger.Debug<TranslationNodeService>("Updating Dictionary Translation: {itemKey} {culture} {value}", dictItem.ItemKey, culture.Name, value);
                    // Null target text is stored as an empty string.
                    activeTranslation.Value = value.Value != null ? value.Value : string.Empty;
                    // Only updates of an existing translation are counted; a translation added
                    // below is saved but does not raise the count.
                    count++;
                }
                else
                {
                    // there is no current translation - so I need to create a new one.
                    var translations = dictItem.Translations.ToList();
                    // The new translation is added to a copy of Translations and the whole list is
                    // assigned back to the item.
                    var language = this.localizationService.GetAllLanguages().FirstOrDefault(x => x.CultureInfo.Name == culture.Name);
                    if (language != null)
                    {
                        this.logger.Debug<TranslationNodeService>("Adding New Dictionary Translation: {itemKey} {culture} {value}", dictItem.ItemKey, culture.Name, value);
                        translations.Add(new DictionaryTranslation(language, value.Value != null ? value.Value : string.Empty));
                        dictItem.Translations = translations;
                    }
                    else
                    {
                        // With no installed language for the culture nothing is added, but the
                        // item is still saved below.
                        this.logger.Warn<TranslationNodeService>("Cannont Add value for language {culture} it may not be installed", culture.Name);
                    }
                }

                // Saves once per leaf, so each item is written as soon as its leaf is handled.
                this.localizationService.Save(dictItem);
            }

            // handle the 'child' translation items.
            if (value.HasChildValues())
            {
                // Each inner value's dictionary key is passed on; it is only parsed when that
                // value is a leaf.
                foreach (var child in value.InnerValues)
                {
                    count += this.SetDictionaryValue(child.Key, child.Value, culture);
                }
            }

            return count;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// scopeProvider and logger go to the base class, which supplies the scopeProvider and
        /// logger members used throughout this class.
        /// </summary>
        public TranslationNodeService(
            IScopeProvider scopeProvider,
            ITranslationNodeRepository nodeRepository,
            ITranslationPropertyRepository propertyRepository,
            TranslationSetService setService,
            TranslationRelationService relationService,
            TranslationPropertyService propertyService,
            IEntityService entityService,
            IContentService contentService,
            IContentTypeService contentTypeService,
            ILocalizationService localizationService,
            IUserService userService,
            ILogger logger)
            : base(scopeProvider, nodeRepository, logger)
        {
            this.nodeRepository = nodeRepository;
            this.propertyRepository = propertyRepository;
            this.setService = setService;
            this.relationService = relationService;
            this.propertyService = propertyService;
            this.entityService = entityService;
            this.contentService = contentService;
            this.contentTypeService = contentTypeService;
            this.userService = userService;
            this.localizationService = localizationService;

            // Empty-node filtering in CreateTranslation and UpdateTranslation applies only when
            // this is false.
            IncludeEmptyNodes = true;
        }

        #endregion

        #region Saving Deleting Cloning

        /// <summary>
        /// Save a Node (and properties)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override TranslationNode Save(TranslationNode item)
        {
            // The single-argument Save always writes properties as well.
            return Save(item, true);
        }

        /// <summary>
        /// Writes the node row through the base class first, then its properties, which are tied to
        /// the node by Key. Pass false when only status or version fields changed, as
        /// UpdateStatusByProperties and SetContentVersion do, to leave stored properties untouched.
        /// </summary>
        public TranslationNode Save(TranslationNode item, bool saveProperties)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var node = base.Save(item);
            if (saveProperties)
            {
                // Properties come from the input item's groups, and the returned node's groups are
                // replaced by the saved copies.
                node.Groups = SaveProperties(item).ToList();
            }

            return node;
        }

        /// <summary>
        /// Save properties/group associated with a node
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private IEnumerable<TranslationPropertyGroup> SaveProperties(TranslationNode item)
        {
            // Null Groups means nothing is saved and the orphan clean-up is skipped, so stored
            // properties stay; an empty list instead leads to every stored property being deleted,
            // within the limit below.
            if (item.Groups == null)
            {
                return Enumerable.Empty<TranslationPropertyGroup>();
            }

            var propertyIds = new List<int>();
            var groups = new List<TranslationPropertyGroup>();

            // One auto-completing scope covers all property saves and the orphan delete.
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                foreach (var group in item.Groups)
                {
                    var groupResult = new TranslationPropertyGroup(group.Name);
                    var properties = new List<TranslationProperty>();

                    foreach (var p in group.Properties)
                    {
                        // Every property is pointed at this node's key before saving, whatever key
                        // it carried.
                        p.NodeKey = item.Key;
                        var propertyResult = this.propertyRepository.Save(p);
                        properties.Add(propertyResult);
                        propertyIds.Add(propertyResult.Id);
                    }

                    groupResult.Properties = properties;
                    groups.Add(groupResult);
                }

                // clear out orphans offset between the two lists
                var allProperties = this.GetPropertiesFlat(item).ToList();
                if (allProperties != null && allProperties.Count > 0)
                {
                    this.logger.Debug<TranslationNodeService>("Orphan check Current:{currentCount} Expected:{propertyIdCount}", allProperties.Count, propertyIds.Count);
                    var diffs = allProperties.Where(x => !propertyIds.Contains(x.Id)).Select(y => y.Id).ToArray();
                    // Deletion runs only for 1 to 299 orphans; 300 or more are left in place and
                    // just logged.
                    if (diffs != null && diffs.Length > 0 && diffs.Length < 300)
                    {
                        // there is something strange going on here with empty nodes removing properties...
                        this.logger.Debug<TranslationNodeService>("Removing {count} orphaned properties from node {key}", diffs.Length, item.Key);
                        this.propertyRepository.Delete(diffs);
                    }

                    if (diffs.Length >= 300)
                    {
                        // something strange is happening - all our nodes should have < 300 items.
                        // so this is just another safety measure.
                        this.logger.Warn<TranslationNodeService>("Removing missing properties attempted to remove {count} items, this seems wrong", diffs.Length);
                    }
                }
            }

            // Returned groups carry only the group name and the saved properties.
            return groups;
        }

        /// <summary>
        /// Delete a single node (and it's properties)
        /// </summary>
        /// <param name="id"></param>
        public override void Delete(int id)
        {
            this.logger.Debug<TranslationNodeService>("Delete Node Called: {id}", id);

            // Properties are deleted by node key before the node row, in one scope; the key comes
            // from the stored node, so an unknown id skips the property delete but still calls the
            // base delete.
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                var node = nodeRepository.Get(id);
                if (node != null)
                {
                    propertyRepository.DeleteByNodeKey(node.Key);
                }

                base.Delete(id);
            }
        }

        /// <summary>
        /// Deletes multiple nodes (and their properties). 
        /// </summary>
        /// <param name="ids"></param>
        public override void Delete(params int[] ids)
        {
            // An empty id list returns before opening a scope or touching either repository.
            if (ids.Length == 0) return;
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                // Nodes are loaded only to obtain their keys for the property delete.
                foreach (var node in this.nodeRepository.GetAll(ids))
                {
                    this.logger.Debug<TranslationNodeService>("Deleting Node: {id} {key}", node.Id, node.Key);
                    this.propertyRepository.DeleteByNodeKey(node.Key);
                }

                base.Delete(ids);
            }
        }

        #endregion

        #region Get / Node Info

        /// <summary>
        /// Stored node only, without properties, names, paths or sibling state.
        /// </summary>
        public TranslationNode GetBare(int id)
        {
            return base.Get(id);
        }

        /// <summary>
        /// Groups follow the master content type's group order only when sortGroups is true;
        /// otherwise they keep the order GetProperties produced.
        /// </summary>
        public TranslationNode Get(int id, bool sortGroups)
        {
            var item = Get(id);
            if (item != null & sortGroups)
            {
                SortGroups(item);
            }

            return item;
        }

        /// <summary>
        /// Get a node with its properties.
        /// </summary>
        /// <param name="id">The ID of the node to get</param>
        /// <returns></returns>
        public override TranslationNode Get(int id)
        {
            var item = base.Get(id);
            if (item == null)
            {
                return null;
            }

            // Attaches properties, then the sibling flag, then refreshes names and full paths; the
            // full lookup reads both content items and every ancestor on each call.
            item.Groups = this.GetProperties(item);
            item.HasOpenSiblings = this.HasOpenSiblings(item);
            item = this.GetContentElements(item, true);

            return item;
        }

        /// <summary>
        /// Gets the specified nodes (and properties)
        /// </summary>
        /// <param name="ids">The IDs of the Nodes to get</param>
        /// <returns></returns>
        public override IEnumerable<TranslationNode> GetAll(params int[] ids)
        {
            // Adds properties, blank names and sibling flags; the result is lazy, so lookups run
            // when it is enumerated.
            return GetFullNodeProperties(base.GetAll(ids), true);
        }

        /// <summary>
        /// get the nodes without the add content lookup on the master and target nodes.
        /// </summary>
        /// <param name="ids">Array of node ids to return</param>
        /// <returns></returns>
        public IEnumerable<TranslationNode> GetAllBasic(params int[] ids)
        {
            // Still loads properties and fills blank names; only the open-sibling query is skipped
            // and no full paths are built.
            var nodes = base.GetAll(ids);
            return this.GetFullNodeProperties(nodes, false);
        }

        /// <summary>
        /// Stored nodes only, with no property or content lookups.
        /// </summary>
        public IEnumerable<TranslationNode> GetAllBare(params int[] ids)
        {
            return base.GetAll(ids);
        }

        /// <summary>
        /// GetAll - with paging
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public override Umbraco.Core.Models.PagedResult<TranslationNode> GetAllPages(
            int page,
            int pageSize,
            params int[] ids)
        {
            // Paging happens on the stored nodes first, so only the items of the requested page
            // are enriched.
            var nodes = base.GetAllPages(page, pageSize, ids);
            nodes.Items = GetFullNodeProperties(nodes.Items, true);
            return nodes;
        }

        #endregion

        #region Node By Status

        /// <summary>
        /// Stored open nodes for one culture, without properties or content lookups.
        /// </summary>
        public IEnumerable<TranslationNode> GetOpenNodes(string cultureName)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return this.nodeRepository.GetNodesByStatus(NodeStatus.Open, cultureName);
            }
        }

        /// <summary>
        /// Open nodes for the same target page, culture and set; CreateNodes updates the first of
        /// these instead of creating another node.
        /// </summary>
        public IEnumerable<TranslationNode> GetExistingOpenNodes(int targetId, string cultureName, Guid setKey)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return nodeRepository.GetExistingNodes(targetId, cultureName, (int)NodeStatus.Open, setKey);
            }
        }

        public IEnumerable<TranslationNode> GetByStatus(NodeStatus status)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                // Results are enriched lazily with properties, blank names and sibling flags.
                return GetFullNodeProperties(this.nodeRepository.GetNodesByStatus(status, ""));
            }
        }

        #endregion

        #region Get By Culture/Node

        public IEnumerable<TranslationNode> GetByCulture(string name)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return GetFullNodeProperties(this.nodeRepository.GetByCulture(name));
            }
        }

        /// <summary>
        /// Pages at the repository, then enriches only that page's items.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationNode> GetByCultureAndStatus(
            string cultureName,
            NodeStatus status,
            int page,
            int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var nodes = this.nodeRepository.GetNodesByStatus(status, cultureName, page, pageSize);
                nodes.Items = GetFullNodeProperties(nodes.Items);

                return nodes;
            }
        }

        /// <summary>
        /// Same paging and enrichment as GetByCultureAndStatus, filtered by node id instead of
        /// culture.
        /// </summary>
        public Umbraco.Core.Models.PagedResult<TranslationNode> GetByNodeAndStatus(int nodeId, NodeStatus status, int page, int pageSize = Translate.PageSize)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                var nodes = this.nodeRepository.GetNodesByIdAndStatus(status, nodeId, page, pageSize);
                nodes.Items = GetFullNodeProperties(nodes.Items);
                return nodes;
            }
        }

        /// <summary>
        /// Return nodes without the GetContentElements calls
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public IEnumerable<TranslationNode> GetByCultureAndStatus(string culture, NodeStatus status)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return this.nodeRepository.GetNodesByStatus(status, culture);
            }
        }

        /// <summary>
        /// Maps culture name to node count for one status, straight from the repository.
        /// </summary>
        public Dictionary<string, int> GetCultureCount(NodeStatus status)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return nodeRepository.GetCultureCounts(status);
            }
        }

        /// <summary>
        /// works out what all the target cultures for the TM are (and returns the display format
        /// of the culture)
        /// </summary>
        /// <returns>an IEumerable of culture info</returns>
        public IEnumerable<CultureInfoView> GetCultures()
        {
            // An iterator: the scope and repository call start only when the caller begins
            // enumerating, and the scope ends when enumeration finishes or is abandoned.
            using (var scope = scopeProvider.CreateScope())
            {
                var langs = nodeRepository.GetAllCultures();
                foreach (var lang in langs)
                {
                    // CultureInfo.GetCultureInfo throws CultureNotFoundException for a stored name
                    // the runtime does not know, which ends the enumeration.
                    var cult = CultureInfo.GetCultureInfo(lang).ToCultureInfoView();
                    if (cult != null)
                    {
                        yield return cult;
                    }
                }
            }
        }

        /// <summary>
        /// Get the nodes associated with a job - display friendly view
        /// </summary>
        /// <param name="id"></param>
        /// <param name="full">normally false - we sorted the extra content lookup in the GetAll_Hack / not undoing the work</param>
        /// <returns></returns>
        public IEnumerable<TranslationNode> GetByJobId(int id, bool full = false, bool checkSiblings = false)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                // Returns the stored nodes unless full is true; checkSiblings only has an effect
                // when full is true.
                var nodes = this.nodeRepository.GetByJobId(id);
                if (full)
                {
                    return this.GetFullNodeProperties(nodes, checkSiblings);
                }
                else
                {
                    return nodes;
                }
            }
        }

        #endregion

        #region Siblings

        public IEnumerable<TranslationNode> GetSiblingNodes(int nodeId)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                // The stored node is enough here, since only status, ids and culture are read.
                var node = nodeRepository.Get(nodeId);
                if (node != null)
                {
                    return GetSiblingNodes(node);
                }

                return Enumerable.Empty<TranslationNode>();
            }
        }

        public IEnumerable<TranslationNode> GetSiblingNodes(TranslationNode node)
        {
            // Relies on NodeStatus ordering: Downloaded and every later status report no siblings.
            if (node.Status >= NodeStatus.Downloaded)
            {
                return Enumerable.Empty<TranslationNode>();
            }

            using (var scope = scopeProvider.CreateScope())
            {
                // Siblings are open nodes with the same master and culture but a different node
                // id.
                return this.nodeRepository.GetOpenSiblings(node.MasterNodeId, node.Id, node.Culture.Name);
            }
        }

        #endregion

        #region Node Sorting and Node Element updates

        /// <summary>
        /// Dictionary nodes take their own path. For content, a full lookup refreshes names and
        /// builds full paths for both sides; otherwise only a blank name is filled, and that side's
        /// path is set to empty.
        /// </summary>
        private TranslationNode GetContentElements(TranslationNode node, bool fullContentLookup)
        {
            if (node.IsDictionary)
            {
                return GetDictionaryElements(node, fullContentLookup);
            }

            if (fullContentLookup || string.IsNullOrWhiteSpace(node.MasterNodeName))
            {
                var (name, path) = GetNameAndPath(node.MasterNodeId, fullContentLookup);
                node.MasterNodeName = name;
                node.MasterNodePath = path;
            }

            if (fullContentLookup || string.IsNullOrWhiteSpace(node.TargetNodeName))
            {
                var (name, path) = GetNameAndPath(node.TargetNodeId, fullContentLookup);
                node.TargetNodeName = name;
                node.TargetNodePath = path;
            }

            return node;
        }

        /// <summary>
        /// On a full lookup or a blank master name, both names become the dictionary item key, or
        /// null when the item is gone; paths are fixed labels, the target one carrying the
        /// culture's display name.
        /// </summary>
        private TranslationNode GetDictionaryElements(TranslationNode node, bool fullContentLookup)
        {
            if (fullContentLookup || string.IsNullOrWhiteSpace(node.MasterNodeName))
            {
                var item = this.localizationService.GetDictionaryItemById(node.MasterNodeId);
                node.MasterNodeName = item?.ItemKey;
                node.MasterNodePath = "Dictionary";
                node.TargetNodeName = item?.ItemKey;
                node.TargetNodePath = $"Dictionary ({node.Culture.DisplayName})";
            }

            return node;
        }

        /// <summary>
        /// Name and path stay empty when the entity is not found; the path is built only when full
        /// is true because every level costs an entity lookup.
        /// </summary>
        private (string name, string path) GetNameAndPath(int nodeId, bool full)
        {
            var name = string.Empty;
            var path = string.Empty;

            var entity = entityService.Get(nodeId);
            if (entity != null)
            {
                name = entity.Name;
                if (full)
                {
                    path = GetContentPath(entity);
                }
            }

            return (name, path);
        }

        /// <summary>
        /// Walks up parents recursively, joining names with ' &gt; '. Example: Team under About
        /// under Home gives 'Home &gt; About &gt; Team'. A parent id of zero or below stops the
        /// walk, and so does a parent that cannot be found.
        /// </summary>
        private string GetContentPath(IUmbracoEntity item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var startPath = string.Empty;
            if (item.ParentId > 0)
            {
                var parentItem = entityService.Get(item.ParentId);

                if (parentItem != null)
                {
                    startPath += GetContentPath(parentItem);
                }
            }

            if (!string.IsNullOrWhiteSpace(startPath))
            {
                return startPath + " > " + item.Name;
            }

            return item.Name;
        }

        /// <summary>
        /// update the permissions if they have been translated
        /// </summary>
        /// <param name="nodes">A list of nodes to check</param>
        /// <param name="currentUser">the current user</param>
        /// <returns></returns>
        public IEnumerable<TranslationNode> UpdateNodePermissions(List<TranslationNode> nodes, IUser currentUser)
        {
            // read - 'F'
            // write - 'A'
            // setpermissions - 'W'
            // delete - 'D'
            // publish - 'U'
            // send to publis - 'V'
            // copy - 'M'
            // sort - 'S'
            // unpublish - 'Z'
            // rollback - 'O'
            // route map - '3'

            // have no idea why I created this as an array and not a list...
            var ids = nodes.Select(x => x.TargetNodeId).ToArray();

            // Fetches paths for all target ids in one call, then reads the user's permissions on
            // each path. Nodes whose target yields no document path keep their previous
            // TargetNodePermissions.
            var userPermissions = this.entityService.GetAllPaths(UmbracoObjectTypes.Document, ids).ToArray();
            foreach (var path in userPermissions)
            {
                var permissions = userService.GetPermissionsForPath(currentUser, path.Path);
                // The permission set's EntityId ties it back to a node; when several nodes share
                // one target, only the first receives the value.
                var node = nodes.FirstOrDefault(x => x.TargetNodeId == permissions.EntityId);
                if (node != null)
                {
                    // Stored as a comma-joined list of permission letters, for example 'F,A,U'.
                    node.TargetNodePermissions = string.Join(",", permissions.GetAllPermissions());
                }
            }

            return nodes;
        }

        public void EnsurePermissions(IEnumerable<TranslationNode> nodes, int userId, bool checkPublish)
        {
            // Dictionary nodes need no content permissions, so a batch of only dictionary nodes,
            // or an empty batch, passes at once.
            if (nodes.All(x => x.IsDictionary))
            {
                return;
            }

            // These letters are the publish and write entries of the list in
            // UpdateNodePermissions.
            var publishPermission = "U";
            var savePermission = "A";

            var user = this.userService.GetUserById(userId);
            if (user == null)
            {
                // An unknown user id fails the whole check before any permission is read.
                throw new KeyNotFoundException($"No user of id {userId} found");
            }

            // Only content nodes are checked, and when checkPublish is true save permission is not
            // tested separately.
            var protoNodes = this.UpdateNodePermissions(nodes.Where(x => !x.IsDictionary).ToList(), user);
            if (checkPublish)
            {
                // all nodes must have publish permisions
                if (!protoNodes.All(x => x.TargetNodePermissions.Contains(publishPermission)))
                {
                    throw new AccessViolationException("You do not have publish permissions for one or more target node");
                }
            }
            else
            {
                // all nodes must have save permisions
                if (!protoNodes.All(x => x.TargetNodePermissions.Contains(savePermission)))
                {
                    throw new AccessViolationException("You do not have save permissions for one or more target nodes");
                }
            }
        }

        /// <summary>
        /// Lazy: each node is enriched as it is enumerated, with blank names filled but no full
        /// paths, then its properties and, if asked, its sibling flag. The same object is updated
        /// and yielded.
        /// </summary>
        public IEnumerable<TranslationNode> GetFullNodeProperties(IEnumerable<TranslationNode> items, bool checkSiblings = true)
        {
            foreach (var item in items)
            {
                var node = GetContentElements(item, false);
                node.Groups = this.GetProperties(item);

                if (checkSiblings)
                {
                    item.HasOpenSiblings = HasOpenSiblings(item);
                }

                yield return node;
            }
        }

        /// <summary>
        /// sorts the TranslationPropertyGroup - DO NO CALL INSIDE A SCOPE!!
        /// </summary>
        /// <param name="item"></param>
        private void SortGroups(TranslationNode item)
        {
            // Dictionary nodes and negative master ids have no content type to sort by, so groups
            // stay as they are.
            if (item.IsDictionary || item.MasterNodeId < 0)
            {
                return;
            }

            var content = contentService.GetById(item.MasterNodeId);
            if (content == null)
            {
                return;
            }

            var contentType = contentTypeService.Get(content.ContentTypeId);
            if (contentType == null)
            {
                return;
            }

            // Copies each content type group's SortOrder onto the node group with the same display
            // name, ignoring case; node groups with no match keep their current SortOrder.
            foreach (var group in contentType.CompositionPropertyGroups)
            {
                var match = item.Groups.FirstOrDefault(x => x.DisplayName.InvariantEquals(group.Name));
                if (match != null)
                {
                    match.SortOrder = group.SortOrder;
                }
            }

            // OrderBy is stable, so groups with equal SortOrder keep their relative order.
            item.Groups = item.Groups.OrderBy(x => x.SortOrder).ToList();
        }

        /// <summary>
        /// Rebuilds groups from the flat property rows: sorted by SortOrder, then grouped by Group
        /// name. GroupBy keeps first-appearance order, so each group's position follows its lowest
        /// sort order. A null node gives an empty list.
        /// </summary>
        private List<TranslationPropertyGroup> GetProperties(TranslationNode item)
        {
            var groups = new List<TranslationPropertyGroup>();
            if (item != null)
            {
                using (var scope = scopeProvider.CreateScope())
                {
                    var groupedResult = this.propertyRepository.GetByNodeKey(item.Key)
                        .OrderBy(x => x.SortOrder)
                        .GroupBy(x => x.Group)
                        .ToList();

                    foreach (var grp in groupedResult)
                    {
                        var propGroup = new TranslationPropertyGroup(grp.Key);
                        propGroup.Properties.AddRange(grp.AsEnumerable().OrderBy(x => x.SortOrder));
                        groups.Add(propGroup);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Flat stored properties for the node, used by the orphan check in SaveProperties.
        /// </summary>
        private IEnumerable<TranslationProperty> GetPropertiesFlat(TranslationNode item)
        {
            if (item != null)
            {
                using (var scope = scopeProvider.CreateScope(autoComplete: true))
                {
                    return this.propertyRepository.GetByNodeKey(item.Key);
                }
            }

            return Enumerable.Empty<TranslationProperty>();
        }

        #endregion

        #region Node Translations

        /// <summary>
        /// optionally clones the node to a new 'open' state,
        /// when it has open siblings or none are left open.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="cloneToPending"></param>
        public void Cancel(TranslationNode node, bool cloneToPending)
        {
            // Without cloneToPending nothing happens; the passed node itself is neither changed
            // nor saved here.
            if (cloneToPending)
            {
                // Clones when the node's cached flag says siblings are open, or when a fresh check
                // finds none open, and saves the clone as Open.
                if (node.HasOpenSiblings || !HasOpenSiblings(node))
                {
                    // Clone reloads the node with its properties before copying.
                    var cloned = Clone(node);
                    cloned.Status = NodeStatus.Open;
                    Save(cloned);
                }
            }
        }

        /// <summary>
        /// Only InProgress nodes are re-evaluated. The node is set to Reviewing and reverts to
        /// InProgress at the first untranslated target; it is saved, without properties, only when
        /// it moved to Reviewing.
        /// </summary>
        public NodeStatus UpdateStatusByProperties(TranslationNode node)
        {
            if (node.Status == NodeStatus.InProgress)
            {
                // Loads stored properties when the caller passed a node without groups.
                if (node.Groups == null)
                {
                    node.Groups = this.GetProperties(node);
                }

                node.Status = NodeStatus.Reviewing;
                foreach (var p in node.Groups.SelectMany(x => x.Properties))
                {
                    if (!this.IsTranslated(p.Target))
                    {
                        node.Status = NodeStatus.InProgress;
                        break;
                    }
                }

                if (node.Status != NodeStatus.InProgress)
                {
                    this.Save(node, false);
                }
            }

            return node.Status;
        }

        /// <summary>
        /// Same test as UpdateStatusByProperties, but returns Updated when every target is
        /// translated and neither changes nor saves the node; Groups must already be loaded.
        /// </summary>
        public NodeStatus GetStatusByProperties(TranslationNode node)
        {
            foreach (var p in node.Groups.SelectMany(x => x.Properties))
            {
                if (!this.IsTranslated(p.Target))
                {
                    return NodeStatus.InProgress;
                }
            }

            return NodeStatus.Updated;
        }

        /// <summary>
        /// A value with children counts as translated only when every child does, recursively.
        /// Example: {a: translated, b: not} gives false.
        /// </summary>
        public Boolean IsTranslated(TranslationValue value)
        {
            if (!value.HasChildValues())
            {
                // an empty target counts only once TranslateBlanks has marked it (its source is blank)
                return value.Translated;
            }

            foreach (var kvp in value.InnerValues)
            {
                if (!IsTranslated(kvp.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Marks as translated, with empty text, each target leaf whose source leaf is blank,
        /// walking source and target trees together. Only the in-memory node changes; saving is
        /// left to the caller.
        /// </summary>
        public void TranslateBlanks(TranslationNode node)
        {
            foreach (var property in node.Groups.SelectMany(x => x.Properties))
            {
                TranslateBlanks(property.Source, property.Target);
            }
        }

        private void TranslateBlanks(TranslationValue source, TranslationValue target)
        {
            if (target == null)
            {
                return;
            }

            // Children are matched by key, and a source child with no target counterpart is
            // skipped; when the source has children its own Value is not checked.
            if (source.HasChildValues())
            {
                foreach (var childKvp in source.InnerValues)
                {
                    var childTarget = target.GetInnerValue(childKvp.Key);
                    if (childTarget != null)
                    {
                        TranslateBlanks(childKvp.Value, childTarget);
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(source.Value))
            {
                // if the soucre is empty, then we can set the target as translated (empty)
                target.Value = string.Empty;
                target.Translated = true;
            }
        }

        #endregion

        #region Property Changes

        /// <summary>
        /// Saves one property row in its own auto-completing scope, without touching its node.
        /// </summary>
        public void SaveProperty(TranslationProperty property)
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                this.propertyRepository.Save(property);
            }
        }

        public void DeleteProperty(int id)
        {
            this.logger.Debug<TranslationNodeService>("Deleting Property {id} ", id);

            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                this.propertyRepository.Delete(id);
            }
        }

        /// <summary>
        /// Deletes the given property ids in one scope, independent of any node.
        /// </summary>
        public void DeleteProperties(params int[] ids)
        {
            this.logger.Debug<TranslationNodeService>("Deleting {count} Properties", ids.Length);

            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                this.propertyRepository.Delete(ids);
            }
        }

        #endregion

        /// <summary>
        /// Same rule as GetSiblingNodes, but only asks whether any exist.
        /// </summary>
        public Boolean HasOpenSiblings(TranslationNode node)
        {
            if (node.Status >= NodeStatus.Downloaded)
            {
                return false;
            }

            using (var scope = scopeProvider.CreateScope())
            {
                return this.nodeRepository.HasOpenSiblings(node.MasterNodeId, node.Id, node.Culture.Name);
            }
        }

        /// <summary>
        /// Reloads the stored node with properties by id, so unsaved changes on the passed node are
        /// not part of the copy.
        /// </summary>
        public TranslationNode Clone(TranslationNode node)
        {
            var item = this.Get(node.Id);
            using (var scope = scopeProvider.CreateScope())
            {
                return this.nodeRepository.Clone(item);
            }
        }

        /// <summary>
        /// Removes open nodes where the content is either the master or the target, in one scope.
        /// </summary>
        public void DeleteNodes(IContent item)
        {
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                this.nodeRepository.DeleteOpenByMasterId(item.Id);
                this.nodeRepository.DeleteOpenByTargetId(item.Id);
            }
        }

        #region content methods

        /// <summary>
        /// Checks relations where the content is the parent, that is the master side.
        /// </summary>
        public Boolean HasRelations(IContent item)
        {
            return this.relationService.GetByParentId(item.Id).Any();
        }

        public IEnumerable<IRelation> GetRelations(IContent item)
        {
            return this.GetRelations(item.Id);
        }

        /// <summary>
        /// Relations where the id is the child, that is the translated copy side.
        /// </summary>
        public IEnumerable<IRelation> GetRelations(int id)
        {
            return this.relationService.GetByChildId(id);
        }

        /// <summary>
        /// Walks the target's parent relations and returns the first related content that lies in
        /// the given set's master site, or null.
        /// </summary>
        public IContent GetMasterFromTarget(IContent target, TranslationSet set)
        {
            var relations = this.relationService.GetByChildId(target.Id);
            if (relations == null)
            {
                return null;
            }

            foreach (var relation in relations)
            {
                var rContent = this.contentService.GetById(relation.ParentId);
                if (rContent != null)
                {
                    if (this.setService.IsInMasterSet(rContent, set.Id))
                    {
                        return rContent;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates or updates nodes in every set whose path covers the master, each using all of
        /// that set's sites.
        /// </summary>
        public IEnumerable<TranslationNode> CreateNodes(IContent master, NodeCreationOptions options)
        {
            var sets = setService.GetSetsByPath(master.Path);
            if (sets == null || !sets.Any())
            {
                return Enumerable.Empty<TranslationNode>();
            }

            var nodeList = new List<TranslationNode>();

            foreach (var set in sets)
            {
                nodeList.AddRange(this.CreateNodes(set, master, options, set.Sites));
            }

            return nodeList;
        }

        /// <summary>
        /// Same as above, but each set's sites are narrowed to the given site details.
        /// </summary>
        public IEnumerable<TranslationNode> CreateNodes(IContent master, NodeCreationOptions options, SiteDetail[] sites)
        {
            var sets = this.setService.GetSetsByPath(master.Path);
            if (sets == null || !sets.Any())
            {
                return Enumerable.Empty<TranslationNode>();
            }

            var nodeList = new List<TranslationNode>();

            foreach (var set in sets)
            {
                nodeList.AddRange(this.CreateNodes(set, master, options, sites));
            }

            return nodeList;
        }

        public IEnumerable<TranslationNode> CreateNodes(TranslationSet set, IContent master, NodeCreationOptions options, SiteDetail[] siteIds)
        {
            // No matching site in this set means no nodes and no page lookups.
            var includeSites = set.GetIncludedSites(siteIds);
            if (!includeSites.Any())
            {
                return Enumerable.Empty<TranslationNode>();
            }

            return this.CreateNodes(set, master, options, includeSites);
        }

        /// <summary>
        /// Main creation path: skips ignored doc types, finds or copies target pages, then for each
        /// page updates the open node for that target, culture and set or creates a new one. Nodes
        /// cancelled by a Creating handler or skipped as loopbacks are left out of the result.
        /// </summary>
        public IEnumerable<TranslationNode> CreateNodes(TranslationSet set, IContent master, NodeCreationOptions options, IEnumerable<TranslationSetSite> sites)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            if (master == null)
            {
                throw new ArgumentNullException(nameof(master));
            }

            var docType = master.ContentType.Alias;
            if (set.IsDocTypeToIgnore(docType))
            {
                return Enumerable.Empty<TranslationNode>();
            }

            var nodeList = new List<TranslationNode>();

            // Missing target pages are copied only for Force, or for Create when the set allows
            // copy on create; Existing never copies.
            var copyToOnCreate = options.ChangeType == TranslationChangeType.Force
                || (options.ChangeType == TranslationChangeType.Create && set.CopyOnCreate);

            // Set properties are a comma-delimited list; entries starting with '-' also act as
            // exclusion patterns when the set uses regex properties.
            var propertyAliases = set.Properties.ToDelimitedList(",").ToList();
            var pages = this.GetOrCreatePages(set, sites, master, copyToOnCreate);

            // For Existing changes only properties dirty on the master are taken.
            var dirty = options.ChangeType == TranslationChangeType.Existing;
            foreach (var page in pages)
            {
                // Optional progress callback, one message per target page.
                options.Update?.Invoke($"Creating {master.Name} ({page.Key.Culture.DisplayName})");

                // Only the first open node is used if several exist.
                var existingNode = GetExistingOpenNodes(page.Value.Id, page.Key.CultureName, set.Key).FirstOrDefault();
                var oldToNew = new PageCreationOptions()
                {
                    OnlyDirty = dirty,
                    Master = master,
                    Target = page.Value,
                    Set = set,
                    Site = page.Key,
                    Properties = propertyAliases,
                    RegExProperties = set.UseRegExProperties,
                    NodeOptions = options
                };

                if (existingNode != null)
                {
                    var translation = this.UpdateTranslation(existingNode, oldToNew);
                    if (translation != null)
                    {
                        nodeList.Add(translation);
                    }
                }
                else
                {
                    var translation = this.CreateTranslation(oldToNew);
                    if (translation != null)
                    {
                        nodeList.Add(translation);
                    }
                }
            }

            return nodeList;
        }

        /// <summary>
        /// Merges freshly built properties into an existing open node, moves its ContentVersionId
        /// to the master's current version and saves it with properties. A master that is its own
        /// target is allowed only when its type varies by culture.
        /// </summary>
        private TranslationNode UpdateTranslation(TranslationNode node, PageCreationOptions options)
        {
            // check that we're not blowing up on the same page
            if (options.Master.Id == (options.Target?.Id ?? -1) && !options.Master.ContentType.VariesByCulture())
            {
                return null;
            }

            // A Creating handler can set Cancel, and the stored node is then left unchanged.
            if (!fireCreating(new TranslationNodeEventArgs(node)))
            {
                this.logger.Warn<TranslationNodeService>("Creation Halted by Delegage: {0}", node.TargetNodeName);
                return null;
            }

            // Loads stored properties first so AddProperty adds to them rather than to an empty
            // list.
            if (node.Groups == null)
            {
                node.Groups = this.GetProperties(node).ToList();
            }

            foreach (var group in CreateProperties(node, options))
            {
                foreach (var property in group.Properties)
                {
                    node.AddProperty(property);
                }
            }

            node.ContentVersionId = options.Master.VersionId;

            if (!IncludeEmptyNodes && node.Groups.Count == 0)
            {
                return null;
            }

            // Created handlers receive the saved node and may replace what is returned.
            node = Save(node);
            return fireCreated(new TranslationNodeEventArgs(node));
        }

        /// <summary>
        /// Builds a node for one target page; with save false it skips the Creating and Created
        /// events and storage and returns an unsaved node. TargetNodeId is -1 when there is no
        /// target page.
        /// </summary>
        internal TranslationNode CreateTranslation(PageCreationOptions options, bool save = true)
        {
            // check that we're not blowing up on the same page
            if (options.Master.Id == (options.Target?.Id ?? -1) && !options.Master.ContentType.VariesByCulture())
            {
                return null;
            }

            var node = new TranslationNode
            {
                MasterNodeId = options.Master.Id,
                TargetNodeId = options.Target?.Id ?? -1,
                Culture = options.Site.Culture,
                SetKey = options.Set.Key,
                Status = options.NodeOptions.DefaultNodeStatus,
                MasterNodeName = options.Master.Name,
                TargetNodeName = options.Target?.Name ?? string.Empty,
                ContentVersionId = options.Master.VersionId
            };

            if (save && !fireCreating(new TranslationNodeEventArgs(node)))
            {
                this.logger.Warn<TranslationNodeService>("Creation halted by delegage: {0}", node.TargetNodeName);
                return null;
            }

            node.Groups = this.CreateProperties(node, options);

            // Empty nodes are dropped only when IncludeEmptyNodes is false.
            if (!IncludeEmptyNodes && node.Groups.Count == 0)
            {
                return null;
            }

            if (save)
            {
                node = this.Save(node);
                node = fireCreated(new TranslationNodeEventArgs(node));
            }

            return node;
        }

        /// <summary>
        /// Builds property groups: the node-name property first when both the options and the set
        /// ask for it, then each valid set property the master has, optionally only dirty ones,
        /// then removes values matching exclusion patterns.
        /// </summary>
        private List<TranslationPropertyGroup> CreateProperties(
            TranslationNode node,
            PageCreationOptions options)
        {
            var groups = new List<TranslationPropertyGroup>();
            if (options.NodeOptions.IncludeNameChange && options.Set.TranslateNodeName)
            {
                var nameProperty = this.propertyService.GetNodeNameProperty(
                    options.Master,
                    options.Target,
                    options.Set.Culture,
                    options.Site.Culture);
                if (nameProperty != null)
                {
                    groups.AddProperty(nameProperty);
                }
            }

            foreach (var propertyAlias in this.propertyService.GetValidProperties(options.Master, options.Properties))
            {
                if (options.Master.HasProperty(propertyAlias))
                {
                    // Both dirty checks are used so that a change still pending and one from the
                    // last save both count.
                    if (!options.OnlyDirty || options.Master.IsPropertyDirty(propertyAlias) || options.Master.WasPropertyDirty(propertyAlias))
                    {
                        var property = this.propertyService.GetFromContent(
                            options.Master,
                            options.Target,
                            options.Set.Culture,
                            options.Site.Culture,
                            propertyAlias);

                        if (property != null)
                        {
                            // Links the property to this node's key before it is stored.
                            property.NodeKey = node.Key;
                            groups.AddProperty(property);
                        }
                    }
                }
            }

            // Exclusion runs only when the set enables regex properties and at least one '-' entry
            // exists.
            if (options.RegExProperties)
            {
                var patterns = GetPatterns(options.Properties);
                if (patterns.Length > 0)
                {
                    CleanProperties(groups, patterns);
                }
            }

            return groups;
        }

        /// <summary>
        /// Collects entries starting with '-', without the dash and without duplicates. Example:
        /// ['title', '-^grid', '-^grid'] gives ['^grid'].
        /// </summary>
        private string[] GetPatterns(IEnumerable<string> properties)
        {
            var patterns = new List<string>();
            foreach (var property in properties)
            {
                if (!string.IsNullOrWhiteSpace(property) && property[0] == '-')
                {
                    var pattern = property.Substring(1);
                    if (!patterns.Contains(pattern))
                    {
                        patterns.Add(pattern);
                    }
                }
            }

            return patterns.ToArray();
        }

        /// <summary>
        /// Removes a whole property when the root path of its source or target matches; deeper
        /// matches are pruned inside the values by RemoveValueCheck. A property matched on both
        /// sides is listed twice, which RemoveAll handles.
        /// </summary>
        private void CleanProperties(List<TranslationPropertyGroup> groups, string[] patterns)
        {
            foreach (var group in groups)
            {
                var removals = new List<TranslationProperty>();

                foreach (var prop in group.Properties)
                {
                    if (RemoveValueCheck(prop.Source, patterns))
                    {
                        removals.Add(prop);
                    }

                    if (RemoveValueCheck(prop.Target, patterns))
                    {
                        removals.Add(prop);
                    }
                }

                if (removals.Count > 0)
                {
                    group.Properties.RemoveAll(x => removals.Contains(x));
                }
            }
        }

        /// <summary>
        /// Returns true when this value's path matches any pattern, ignoring case. Otherwise it
        /// removes matching children in place and returns false, so a parent stays while its
        /// matching parts go. A value with no path is kept and its children are not checked.
        /// </summary>
        private bool RemoveValueCheck(TranslationValue value, string[] patterns)
        {
            if (string.IsNullOrWhiteSpace(value?.Path))
            {
                return false;
            }

            foreach (var pattern in patterns)
            {
                // Regex.IsMatch throws ArgumentException for a malformed pattern, which stops node
                // creation.
                if (Regex.IsMatch(value.Path, pattern, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }

            if (value.HasChildValues())
            {
                var removals = new List<string>();
                foreach (var child in value.InnerValues)
                {
                    if (RemoveValueCheck(child.Value, patterns))
                    {
                        removals.Add(child.Key);
                    }
                }

                foreach (var key in removals)
                {
                    value.InnerValues.Remove(key);
                }
            }

            return false;
        }

        #region Page Creation / Content Retrieval

        /// <summary>
        /// Maps each site to a page for the master: the master itself for master-site entries,
        /// related translations found under a site's path, and, when asked, newly copied pages for
        /// sites that still have none.
        /// </summary>
        public IDictionary<TranslationSetSite, IContent> GetOrCreatePages(TranslationSet set, IEnumerable<TranslationSetSite> sites, IContent master, bool createIfMissing = false)
        {
            if (master == null)
            {
                throw new ArgumentNullException(nameof(master));
            }

            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            if (sites == null)
            {
                // A null sites argument is reported as ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException(nameof(sites));
            }

            var pages = new Dictionary<TranslationSetSite, IContent>();

            // first assume that the incoming page is the one targetting the master site
            foreach (var site in sites.Where(x => x.Id == set.MasterId))
            {
                // Skips a site when one with the same id and culture is already mapped.
                if (!pages.Any(x => x.Key.Id == site.Id && x.Key.CultureName == site.CultureName))
                {
                    pages.Add(site, master);
                }
            }

            // now do a quick lookup for some relations.
            var relations = relationService.GetByParentId(master.Id).ToList();
            if (relations != null)
            {
                var foundItems = relations
                    .Where(x => x.ChildId != x.ParentId)
                    .Select(x => x.ChildId).ToArray();

                if (foundItems.Length > 0)
                {
                    foreach (var foundItem in entityService.GetAll(UmbracoObjectTypes.Document, foundItems))
                    {
                        // GetTargetSite picks the site whose path the related document lies under;
                        // documents under no listed site are ignored.
                        var site = this.setService.GetTargetSite(sites, foundItem.Path);
                        if (site != null)
                        {
                            // The first document found for a site is kept.
                            if (!pages.ContainsKey(site))
                            {
                                var content = contentService.GetById(foundItem.Id);
                                if (content != null)
                                {
                                    pages.Add(site, content);
                                }
                            }
                        }
                    }
                }
            }

            // finally check to see if any sites are missing that we can create 'fast'
            var missingSites = sites.Where(x => !pages.Any(p => p.Key.Id == x.Id));
            // A site counts as missing when no mapped site shares its id, whatever its culture.
            if (missingSites.Any() && createIfMissing)
            {
                var newPages = CreateMissingPages(set, master, missingSites);
                if (newPages != null)
                {
                    // New pages are written by site key, replacing any entry for the same key.
                    newPages.ToList().ForEach(x => pages[x.Key] = x.Value);
                }
            }

            return pages;
        }

        /// <summary>
        /// Copies the master under the translated counterparts of its parent: each related document
        /// of the parent that lies in a missing site and outside the master set gets a copy of the
        /// master. Returns null when the parent has no relations to other documents.
        /// </summary>
        private IDictionary<TranslationSetSite, IContent> CreateMissingPages(
            TranslationSet set,
            IContent master,
            IEnumerable<TranslationSetSite> missingSites)
        {
            var pages = new Dictionary<TranslationSetSite, IContent>();

            var relations = this.relationService.GetByParentId(master.ParentId);
            if (relations == null)
            {
                return null;
            }

            var foundItems = relations.Where(x => x.ChildId != x.ParentId).Select(x => x.ChildId).ToArray();
            if (foundItems.Length == 0)
            {
                return null;
            }

            foreach (var foundItem in entityService.GetAll(UmbracoObjectTypes.Document, foundItems))
            {
                var site = this.setService.GetTargetSite(set, foundItem.Path);
                if (site != null && missingSites.Contains(site))
                {
                    // At most one copy per site id.
                    if (!pages.Any(x => x.Key.Id == site.Id))
                    {
                        // check to make sure it's not a master page!
                        if (!setService.IsInMasterSet(foundItem, set.Id))
                        {
                            // fastest to check if it's not a master version
                            // might not be if we have a translation set that includes language -> language etc.
                            var newPage = this.CopyContent(master, foundItem);
                            if (newPage != null)
                            {
                                pages.Add(site, newPage);
                            }
                        }
                    }
                }
            }

            return pages;
        }

        /// <summary>
        /// Static, so copies are serialised across every instance of this service.
        /// </summary>
        private readonly static object createLock = new object();

        /// <summary>
        /// Copies master under targetParent, related to the original and without descendants.
        /// Returns null when a page already related to the master has a path starting with the
        /// parent's path, so a second copy is not made.
        /// </summary>
        private IContent CopyContent(IContent master, IUmbracoEntity targetParent)
        {
            // blocking creation
            lock (createLock)
            {
                // check the path of the targetparent
                var targetParentPath = targetParent.Path;
                var relations = relationService.GetByParentId(master.Id);
                if (relations != null && relations.Any())
                {
                    var contentIds = relations.Select(x => x.ChildId).ToArray();
                    if (contentIds.Length > 0)
                    {
                        // this is possibly a nasty recursive loop thats trying to copy....

                        // think this is OK...
                        foreach (var child in entityService.GetAll(UmbracoObjectTypes.Document, contentIds))
                        {
                            if (child.Path.StartsWith(targetParentPath))
                            {
                                return null;
                            }
                        }
                    }
                }

                return this.contentService.Copy(master, targetParent.Id, true, false, -1);
            }
        }

        /// <summary>
        /// Writes a node's target values into its target content without saving it; ProcessContent
        /// saves or publishes afterwards. An Approving handler can cancel. Missing master or target
        /// content marks the node Error, saves it without properties and returns null.
        /// </summary>
        public IContent SetContentFromTranslation(TranslationNode node, CultureInfoView sourceCulture)
        {
            if (!fireApproving(new TranslationNodeEventArgs(node)))
            {
                this.logger.Warn<TranslationNodeService>("Creation of node " + node.MasterNodeName + " stopped by delegate");
                return null;
            }

            // When master and target ids match, the current master is read; otherwise the version
            // stored on the node, falling back to the current content.
            var masterContent = this.FindContent(node.MasterNodeId, node.ContentVersionId, node.MasterNodeId == node.TargetNodeId);
            if (masterContent == null)
            {
                this.logger.Warn<TranslationNodeService>("Cannot find master content id: {contentId} for node {id}", node.MasterNodeId, node.Id);
                node.Status = NodeStatus.Error;
                this.Save(node, false);
                return null;
            }

            var targetContent = this.contentService.GetById(node.TargetNodeId);
            if (targetContent == null)
            {
                this.logger.Warn<TranslationNodeService>("Cannot find target content id: {contentId} for node {id}", node.TargetNodeId, node.Id);
                node.Status = NodeStatus.Error;
                this.Save(node, false);
                return null;
            }

            // The node-name group is applied first, then every other group property by property.
            var nameChange = node.Groups.GetNodeGroup();
            if (nameChange != null)
            {
                SetNodeName(masterContent, targetContent, nameChange, node.MasterNodeId == node.TargetNodeId, node.Culture);
            }

            var properties = node.Groups.GetOrdinaryGroups();
            foreach (var translationGroup in properties)
            {
                foreach (var property in translationGroup.Properties)
                {
                    this.propertyService.SetPropertyValue(masterContent, targetContent, property, sourceCulture, node.Culture);
                }
            }

            // Approved handlers get the node and the updated, still unsaved content.
            fireApproved(new TranslationNodeContentEventArgs(node, targetContent));
            return targetContent;
        }

        /// <summary>
        /// Sets the target name from the 'nodeName' property. isVariant carries the loopback flag:
        /// a separate target gets its invariant Name, while a loopback writes the culture name and
        /// so needs a culture-varying type.
        /// </summary>
        private void SetNodeName(
            IContent source,
            IContent target,
            TranslationPropertyGroup nodeGroup,
            bool isVariant,
            CultureInfoView culture)
        {
            var nameProperty = nodeGroup.Properties.FirstOrDefault(x => x.Alias == "nodeName");
            if (nameProperty == null)
            {
                return;
            }

            if (!isVariant)
            {
                target.Name = nameProperty.Target.Value;
                return;
            }

            if (!target.ContentType.VariesByCulture())
            {
                throw new InvalidOperationException($"Error with {target.Name} [{target.ContentType.Name}] can't update values on a loopback set, when docType doesn't vary by culture");
            }

            target.SetCultureName(nameProperty.Target.Value, culture.Name);
        }

        #endregion

        /// <summary>
        /// With publish true only targetCultureName is published; otherwise the content is saved
        /// unpublished. raiseEvents is passed on to the content service.
        /// </summary>
        public void ProcessContent(IContent content, bool publish, int userId, bool raiseEvents, string targetCultureName)
        {
            if (publish)
            {
                contentService.SaveAndPublish(content, targetCultureName, userId, raiseEvents);
            }
            else
            {
                contentService.Save(content, userId, raiseEvents);
            }
        }

        /// <summary>
        /// A loopback reads the current content by id; otherwise the stored version id is tried
        /// first and the current content used if that version is not found.
        /// </summary>
        private IContent FindContent(int id, int version, bool loopback)
        {
            IContent content;

            if (loopback)
            {
                content = contentService.GetById(id);
            }
            else
            {
                content = contentService.GetVersion(version);
            }

            if (content == null)
            {
                content = contentService.GetById(id);
            }

            return content;
        }

        /// <summary>
        /// Records the item's current version on the node so later approval reads that version;
        /// properties are not saved again.
        /// </summary>
        public void SetContentVersion(int id, IContent item)
        {
            var node = this.GetBare(id);
            if (node != null)
            {
                node.ContentVersionId = item.VersionId;
                this.Save(node, false);
            }
        }

        /// <summary>
        /// Static events are shared by every instance of the service, and handlers stay attached
        /// until removed.
        /// </summary>
        public static event TranslationNodeEventHandler Creating;

        public static event TranslationNodeEventHandler Created;

        public static event TranslationNodeEventHandler Approving;

        public static event TranslationNodeContentEventHandler Approved;

        /// <summary>
        /// True when no Creating handler set Cancel; with no handlers creation goes ahead.
        /// </summary>
        internal static bool fireCreating(TranslationNodeEventArgs e)
        {
            Creating?.Invoke(e);
            return !e.Cancel;
        }

        /// <summary>
        /// Returns e.Node after the handlers run, so a handler can substitute the node the caller
        /// receives.
        /// </summary>
        internal static TranslationNode fireCreated(TranslationNodeEventArgs e)
        {
            Created?.Invoke(e);
            return e.Node;
        }

        /// <summary>
        /// Same cancel rule as fireCreating, applied to approval.
        /// </summary>
        internal static bool fireApproving(TranslationNodeEventArgs e)
        {
            Approving?.Invoke(e);
            return !e.Cancel;
        }

        internal static void fireApproved(TranslationNodeContentEventArgs e)
        {
            Approved?.Invoke(e);
        }
        #endregion

        #region info/display/history
        /// <summary>
        /// Stored nodes for a master content id, without properties or content lookups.
        /// </summary>
        public IEnumerable<TranslationNode> GetByMasterId(int contentId)
        {
            using (var scope = scopeProvider.CreateScope())
            {
                return nodeRepository.GetByMasterId(contentId, 6);
            }
        }

        /// <summary>
        /// With ignorePending only statuses above Cancelled in NodeStatus order count; returns the
        /// most recently updated match for the culture, or null.
        /// </summary>
        public TranslationNode GetLatestNode(int contentId, string langName, bool ignorePending)
        {
            return this.GetByMasterId(contentId)
                .Where(x => (ignorePending == false || x.Status > NodeStatus.Cancelled) && x.Culture.Name == langName)
                .OrderByDescending(x => x.Updated)
                .FirstOrDefault();
        }

        /// <summary>
        /// Nodes made from one master version, newest first, then reduced with
        /// NodeLanguageEqualityComparer; null content gives an empty result.
        /// </summary>
        public IEnumerable<TranslationNode> GetForContentVersion(IContent content, int versionId, bool ignorePending)
        {
            if (content == null)
            {
                return Enumerable.Empty<TranslationNode>();
            }

            return this.GetByMasterId(content.Id)
                    .Where(x => (ignorePending == false || x.Status > NodeStatus.Cancelled)
                        && x.ContentVersionId == versionId)
                    .OrderByDescending(x => x.Updated)
                    .Distinct(new NodeLanguageEqualityComparer());
        }
        #endregion
    }
}
