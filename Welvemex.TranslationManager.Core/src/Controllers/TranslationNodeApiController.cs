/*
 * Exposes Umbraco Web API actions for translation nodes: querying them by culture, status or
 * content, building per-culture summaries, expanding content ids with their descendants, creating
 * nodes from content, target pages or dictionary items, deleting nodes and properties, saving
 * properties, building readable content paths, estimating word counts and copying one culture's
 * values to another. Most actions hand off to TranslationNodeService and TranslationSetService,
 * using Umbraco's content and entity services to load content first. Node creation reports
 * progress through a TranslationHubClient built from the caller's ClientId. Readable paths are
 * built recursively from parent to child and cached per content id in the runtime cache.
 */
using Welvemex.TranslationManager.Core.Hubs;
using Welvemex.TranslationManager.Core.Licencing;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Security;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Persistence;
using Umbraco.Core.Services;
using Umbraco.Web.Mvc;

namespace Welvemex.TranslationManager.Core.Controllers
{
    /// <summary>
    /// Logger, Services and AppCaches are not declared here and come from the base controller;
    /// content is loaded through both the injected contentService and Services.ContentService.
    /// </summary>
    [PluginController("TranslationManager")]
    public class TranslationNodeApiController : TranslationApiController
    {
        private readonly TranslationNodeService nodeService;
        private readonly TranslationSetService setService;
        private readonly TranslationLicenceService licenceService;
        private readonly IContentService contentService;
        private readonly IEntityService entityService;

        public TranslationNodeApiController(TranslationNodeService nodeService, TranslationSetService setService,
            TranslationLicenceService licenceService, IContentService contentService, IEntityService entityService)
        {
            this.nodeService = nodeService;
            this.setService = setService;
            this.licenceService = licenceService;
            this.contentService = contentService;
            this.entityService = entityService;
        }

        /// <summary>
        /// Get a single trasnlation node
        /// </summary>
        [HttpGet]
        public TranslationNode GetNode(int id)
        {
            return this.nodeService.Get(id, true);
        }

        [HttpGet]
        public IEnumerable<TranslationNode> GetByCultureId(string id)
        {
            return this.nodeService.GetByCulture(id);
        }

        [HttpGet]
        public IEnumerable<TranslationNode> GetAllByCultureAndStatus(string id, int status)
        {
            // The status arrives as a plain int and is cast to NodeStatus without checking that it
            // names a defined member.
            return this.nodeService.GetByCultureAndStatus(id, (NodeStatus)status);
        }

        [HttpGet]
        public PagedResult<TranslationNode> GetByCultureAndStatus(string id, int status, int page)
        {
            return this.nodeService.GetByCultureAndStatus(id, (NodeStatus)status, page);
        }

        [HttpGet]
        public PagedResult<TranslationNode> GetByNodeAndStatus(int id, NodeStatus status, int page)
        {
            return this.nodeService.GetByNodeAndStatus(id, status, page);
        }

        [HttpGet]
        public IEnumerable<CultureInfoView> GetCultures()
        {
            return this.nodeService.GetCultures();
        }

        [HttpGet]
        public IEnumerable<SummaryItem> GetSummaryInfo(NodeStatus status)
        {
            // The result maps culture names to node counts for the given status.
            var cultureInfos = nodeService.GetCultureCount(status);

            // The trim happens before set cultures are merged in, so with {en-GB: 5, fr-FR: 3} and
            // only en-GB kept, fr-FR is added back below with a count of 0 if a set uses it.
            if (!licenceService.IsValidForHost() && cultureInfos.Any())
            {
                // we can't update the summary, so we ditch them all and just store the
                // first, as this way we can translate at least a little.
                cultureInfos = cultureInfos.Take(1) // take 1 
                                            .ToDictionary(x => x.Key, x => x.Value);
            }

            // Entries with an empty culture key are dropped. CultureInfo.GetCultureInfo throws
            // CultureNotFoundException for a name it does not recognise, which would fail the
            // whole request.
            var counts = cultureInfos.Where(x => !string.IsNullOrEmpty(x.Key))
                            .Select(x => new SummaryItem
                            {
                                DisplayName = CultureInfo.GetCultureInfo(x.Key).DisplayName,
                                Name = CultureInfo.GetCultureInfo(x.Key).Name,
                                Count = x.Value
                            }).ToList();

            // Adds a zero-count item for each set culture that has no nodes with this status,
            // matching on culture Name, so every culture in use appears in the list.
            foreach (var culture in setService.GetSetCultures().Where(x => !counts.Any(y => y.Name == x.Name)))
            {
                counts.Add(new SummaryItem
                {
                    DisplayName = culture.DisplayName,
                    Name = culture.Name,
                    Count = 0
                });
            }

            return counts.OrderBy(x => x.DisplayName);
        }

        [HttpGet]
        public int GetSummaryCount(NodeStatus status)
        {
            // Unlike GetSummaryInfo, this total is not reduced by the licence check and also
            // counts entries with an empty culture key.
            return nodeService.GetCultureCount(status).Select(x => x.Value).Sum();
        }

        [HttpGet]
        public IEnumerable<int> GetContentIds(int id, bool includeDecendents)
        {
            List<int> ids = new List<int>();

            // The requested id always comes first, even when it has no descendants or does not
            // exist.
            ids.Add(id);
            if (includeDecendents)
            {
                // Sorting by level places every ancestor before its descendants, so callers can
                // process parents first.
                List<int> children = this.entityService.GetDescendants(id).OrderBy(x => x.Level).Select(x => x.Id).ToList();
                if (children.Any())
                {
                    ids.AddRange(children);
                }
            }

            return ids;
        }

        [HttpPost]
        public IEnumerable<int> GetNodesFromList(IEnumerable<ContentNode> nodes)
        {
            List<ContentNode> ids = new List<ContentNode>();

            foreach (var node in nodes)
            {
                // Level is derived from the comma-separated path: "-1,1050,1062" has three
                // entries, giving level 2.
                node.Level = node.Path.ToDelimitedList(',').Count() - 1;
                ids.Add(node);

                if (node.IncludeChildren)
                {
                    // Descendants take their Level from the entity service, so they sort on the
                    // same scale as the path-derived levels.
                    List<ContentNode> children = this.entityService.GetDescendants(node.Id)
                        .OrderBy(x => x.Level)
                        .Select(x => new ContentNode()
                        {
                            Id = x.Id,
                            Level = x.Level
                        }).ToList();

                    if (children.Any())
                    {
                        ids.AddRange(children);
                    }
                }
            }

            // A node listed directly and also reached as a descendant is kept once per Id, and the
            // final order by level keeps parents ahead of children.
            return ids.DistinctBy(x => x.Id)
                .OrderBy(x => x.Level)
                .Select(x => x.Id);
        }

        [HttpPost]
        public TranslationAttempt<IEnumerable<TranslationNode>> CreateNodes(NodeCreateRequest request)
        {
            // A null request produces a failed attempt rather than an exception, unlike
            // CreateNodesFromTarget and CreateDictionaryNodes, which throw.
            if (request == null)
                return TranslationAttempt.Fail<IEnumerable<TranslationNode>>(
                    new ArgumentNullException(nameof(request)));

            try
            {
                List<TranslationNode> nodes = new List<TranslationNode>();
                foreach (var content in this.contentService.GetByIds(request.Ids))
                {
                    if (content != null)
                    {
                        nodes.AddRange(CreateNode(content, request.Options));
                    }
                }

                // Ids were requested but nothing was produced, for example because every item was
                // unpublished and IncludeUnpublished was false, so the call is reported as a
                // failure rather than an empty success.
                if (request.Ids.Count > 0 && nodes.Count == 0)
                {
                    return TranslationAttempt.Fail<IEnumerable<TranslationNode>>("Error one or more nodes could not be created", new Exception("Missing target nodes, pages may not be correctly linked"));
                }

                return TranslationAttempt.Succeed(nodes.AsEnumerable());

            }
            catch (Exception ex)
            {
                // Any exception is logged and returned as a failed attempt, so the client receives
                // the error in the result instead of an HTTP error.
                this.Logger.Error<TranslationNodeApiController>("Error Creating Nodes", ex);

                return TranslationAttempt.Fail<IEnumerable<TranslationNode>>("Error creating translation items", ex);
            }
        }

        private IEnumerable<TranslationNode> CreateNode(IContent item, NodeCreateModel options)
        {
            // Progress messages from the node service go to the hub client identified by
            // options.ClientId through the Update callback below.
            TranslationHubClient hub = new TranslationHubClient(options.ClientId);

            if (item == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // When unpublished content is excluded, a never-published item (PublishedVersionId 0)
            // yields no nodes. An item whose draft differs from its published version is swapped
            // for the published version, so only published values are translated.
            if (!options.IncludeUnpublished)
            {
                if (item.PublishedVersionId == 0)
                {
                    return Enumerable.Empty<TranslationNode>();
                }

                if (item.PublishedVersionId != item.VersionId)
                {
                    item = contentService.GetVersion(item.PublishedVersionId);
                }
            }

            // GetVersion may return null, so the item is checked again after the swap.
            if (item == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // Force and IncludeNameChange make the service build the node regardless of detected
            // changes and include the content name.
            var nodeOptions = new NodeCreationOptions
            {
                ChangeType = TranslationChangeType.Force,
                IncludeNameChange = true,
                DefaultNodeStatus = options.DefaultStatus,
                Update = msg =>
                {
                    hub.SendMessage(msg);
                    return true;
                }
            };

            return nodeService.CreateNodes(item, nodeOptions, options.Sites);

        }

        /// <summary>
        /// There is no try/catch here; HttpResponseException from CreateFromTarget reaches the
        /// client as a 404, and other exceptions propagate.
        /// </summary>
        [HttpPost]
        public IEnumerable<TranslationNode> CreateNodesFromTarget(NodeCreateRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            List<TranslationNode> nodes = new List<TranslationNode>();
            foreach (var content in this.contentService.GetByIds(request.Ids))
            {
                if (content != null)
                {
                    nodes.AddRange(CreateFromTarget(content, request.Options));
                }
            }
            return nodes;
        }

        private IEnumerable<TranslationNode> CreateFromTarget(IContent item, NodeCreateModel options)
        {
            if (item == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // Picks the first set covering the target path that has a site matching one requested
            // in options.Sites on both SiteId and CultureName.
            var set = setService.GetSetsByTargetPath(item.Path).FirstOrDefault(x => options.Sites.Any(s => x.Sites.Any(t => t.Id == s.SiteId && t.CultureName == s.CultureName)));
            if (set == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // find the other node.
            var master = nodeService.GetMasterFromTarget(item, set);

            // Translation is always created from the master page; if GetMasterFromTarget returns
            // null, CreateNode raises a 404.
            return CreateNode(master, options);

        }


        [HttpDelete]
        public void Remove(int id)
        {
            nodeService.Delete(id);
        }

        [HttpDelete]
        public int RemoveOpenByCulture(string id)
        {
            // The returned count is the number of open nodes found for the culture just before
            // they are deleted.
            var items = nodeService.GetByCultureAndStatus(id, NodeStatus.Open);
            var result = items.Count();

            nodeService.Delete(items.Select(x => x.Id).ToArray());

            return result;
        }

        [HttpDelete]
        public void RemoveProperty(int id)
        {
            this.Logger.Debug<TranslationNodeApiController>("Remove Property Called: {id}", id);
            nodeService.DeleteProperty(id);
        }

        [HttpPost]
        public bool SaveProperty(int id, TranslationProperty property)
        {
            var node = EnsureNode(id);
            // A property whose NodeKey belongs to another node is rejected with false and not
            // saved.
            if (property.NodeKey != node.Key)
                return false;

            nodeService.SaveProperty(property);
            return true;

        }

        [HttpPost]
        public bool UpdateProperties(int id, IEnumerable<TranslationProperty> properties)
        {
            var node = EnsureNode(id);
            // A null list is treated as empty, and properties for other nodes are skipped
            // silently, so the result is true even when nothing was saved.
            foreach (var property in properties?.Where(p => p.NodeKey == node.Key) ?? Enumerable.Empty<TranslationProperty>())
            {
                nodeService.SaveProperty(property);
            }
            return true;
        }

        [HttpPost]
        public Dictionary<int, string> NodePaths(IEnumerable<int> ids)
        {
            // Empty or null input returns null rather than an empty dictionary, so callers must
            // handle null.
            if (ids == null || !ids.Any())
                return null;

            var paths = new ConcurrentDictionary<int, string>();

            foreach (var id in ids)
            {
                // Duplicate ids are looked up once; the first result is kept.
                if (!paths.ContainsKey(id))
                {
                    var content = Services.ContentService.GetById(id);
                    if (content != null)
                    {
                        // The last segment (the page's own name) is cut off, so "Home / About /
                        // Team" becomes "Home / About " with its trailing space. A root page such
                        // as "Home" has no slash and stays whole.
                        var path = GetContentPath(id);
                        if (path.IndexOf('/') > 0)
                        {
                            path = path.Substring(0, path.LastIndexOf('/'));
                        }

                        if (content.Trashed)
                        {
                            // The marker is appended directly, so "Home / About " becomes "Home /
                            // About Trashed" and "Home" becomes "HomeTrashed".
                            path += "Trashed";
                        }

                        paths.TryAdd(id, path);
                    }
                    else
                    {
                        // Missing content still gets an entry, so every requested id appears in
                        // the result.
                        paths.TryAdd(id, "!content has been deleted");
                    }
                }

            }

            return paths.ToDictionary(x => x.Key, v => v.Value);
        }

        [HttpPost]
        public IEnumerable<ContentNode> LoadNodesInfo(IEnumerable<int> ids)
        {
            if (ids == null || !ids.Any())
                return Enumerable.Empty<ContentNode>();

            var nodes = new List<ContentNode>();

            foreach (var id in ids)
            {
                // Duplicates are skipped with a linear scan of the nodes already built; ids with
                // no content are left out, unlike NodePaths.
                if (!nodes.Any(x => x.Id == id))
                {
                    var content = Services.ContentService.GetById(id);

                    if (content != null)
                    {
                        var node = new ContentNode()
                        {
                            Id = id,
                            Path = content.Path,
                            Level = content.Level,
                            FriendlyPath = GetContentPath(id)
                        };

                        // Only the first matching set supplies the key and name; with an empty set
                        // list, both fall back to the defaults below.
                        var sets = setService.GetSetsByPath(content.Path);
                        if (sets != null)
                        {
                            node.SetKey = sets.FirstOrDefault()?.Key ?? Guid.Empty;
                            node.SetName = sets.FirstOrDefault()?.Name ?? "No Set";
                        }

                        nodes.Add(node);
                    }
                }
            }
            return nodes;
        }

        public string GetContentPath(int id)
        {
            // Id 0 ends the recursion with an empty path.
            if (id == 0)
                return "";

            var cacheKey = $"tmip_{id}";
            // cached since this never changes for a given id.
            var path = AppCaches.RuntimeCache.GetCacheItem<string>(cacheKey);

            // On a cache miss the parent's path is built first through this same method, so each
            // ancestor's path is cached too. Umbraco root items have ParentId -1, which stops the
            // recursion.
            if (string.IsNullOrWhiteSpace(path))
            {
                var content = Services.ContentService.GetById(id);

                if (content.ParentId > 0)
                {
                    path += GetContentPath(content.ParentId);
                }

                if (!string.IsNullOrWhiteSpace(path))
                {
                    // For page 1062 under 1050 "About" under root 1040 "Home", this yields "Home"
                    // for 1040, then "Home / About" for 1050, then "Home / About / <page name>".
                    path = path + " / " + content.Name;
                }
                else
                {
                    path = content.Name;
                }

                AppCaches.RuntimeCache.InsertCacheItem(cacheKey, () => path);
            }

            return path;
        }

        [HttpPost]
        public IEnumerable<TranslationNode> CreateDictionaryNodes(NodeCreateRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            List<TranslationNode> nodes = new List<TranslationNode>();

            foreach (var id in request.Ids)
            {
                // An id of -1 stands for every root dictionary item rather than a single item.
                if (id == -1)
                {
                    // all nodes 
                    foreach (var node in Services.LocalizationService.GetRootDictionaryItems())
                    {
                        nodes.AddRange(CreateDictionaryNode(node, request.Options));
                    }
                }
                else
                {
                    var content = Services.LocalizationService.GetDictionaryItemById(id);
                    if (content != null)
                    {
                        nodes.AddRange(CreateDictionaryNode(content, request.Options));
                    }
                }
            }

            return nodes;
        }

        private IEnumerable<TranslationNode> CreateDictionaryNode(IDictionaryItem item, NodeCreateModel options)
        {
            TranslationHubClient hub = new TranslationHubClient(options.ClientId);
            if (item == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // Only the progress callback is set; the change type, name change and default status
            // keep NodeCreationOptions' defaults, unlike content nodes.
            var nodeOptions = new NodeCreationOptions
            {
                Update = msg =>
                {
                    hub.SendMessage(msg);
                    return true;
                }
            };

            // Dictionary items have no content path to match a set, so the set id is passed in
            // explicitly.
            return nodeService.CreateDictionaryNodes(item, nodeOptions, options.SetId, options.Sites);

        }

        /// <summary>
        /// Estimates the translation size of a page by building a node in memory from the first set
        /// covering its path and the first site of that set. Returns null when the content, a set
        /// or a site is missing.
        /// </summary>
        public object GetWordCountInfo(int id)
        {
            int words = 0;
            int chars = 0;
            int properties = 0;
            string error = "";
            try
            {
                IContent content = contentService.GetById(id);
                if (content == null) return null; 

                var sets = setService.GetSetsByPath(content.Path); 

                if ( sets == null || !sets.Any())
                    return null;

                var set = sets.FirstOrDefault();

                if (set == null) return null;

                TranslationSetSite site = set.Sites.FirstOrDefault(); 

                if (site == null) return null;
                

                // Target is the content itself only when the chosen site is the set's master site;
                // otherwise no target page is supplied.
                var options = new PageCreationOptions
                {
                    OnlyDirty = false,
                    Master = content,
                    Target = set.MasterId == site.Id ? content : null,
                    Set = set,
                    Site = site,
                    Properties = set.Properties.ToDelimitedList().ToList(),
                    NodeOptions = new NodeCreationOptions
                    {
                        ChangeType = TranslationChangeType.Create,
                        DefaultNodeStatus = NodeStatus.WorkingItem,
                        IncludeNameChange = set.TranslateNodeName
                    }
                }; 

                var node = nodeService.CreateTranslation(options, false);

                if (node == null) return null;

                (words, chars, properties) = GetCounts(node);

            }
            catch(Exception ex)
            {
                // Exceptions are turned into an Error message; the counts stay at zero because
                // they are assigned only after GetCounts succeeds.
                error = "Error " + ex.Message; 
            }
            
            return new {
                Words = words,
                Characters = chars,
                Properties = properties,
                Error = error
            };
        }

        /// <summary>
        /// Counts every property in every group once and sums the words and characters of its
        /// source value.
        /// </summary>
        private (int words, int chars, int properties) GetCounts(TranslationNode node)
        {
            int words = 0;
            int chars = 0;
            int properties = 0; 

            foreach(var group in node.Groups)
            {
                foreach(var item in group.Properties)
                {
                    var (sWords, sChars) = GetCounts(item.Source); 
                    words += sWords;
                    chars += sChars;
                    properties++;
                }
            }
            return (words, chars, properties); 
        }

        /// <summary>
        /// Totals a value's nested child values recursively and then adds its own text.
        /// </summary>
        private (int words, int chars) GetCounts(TranslationValue value)
        {
            int words = 0;
            int chars = 0;

            if (value.HasChildValues())
            {
                foreach (var child in value.InnerValues)
                {
                    var (words1, chars1) = GetCounts(child.Value);
                    words += words1;
                    chars += chars1; 
                }
            }

            if (! String.IsNullOrWhiteSpace(value.Value))
            {
                // Words are space-separated pieces and characters exclude spaces, so "Hello big
                // world" gives 3 words and 13 characters; tabs and line breaks still count as
                // characters.
                words += value.Value.ToDelimitedList(" ").ToList().Count;
                chars += value.Value.Replace(" ", "").Length; 
            }
            return (words, chars); 
        }

        /// <summary>
        /// Turns a missing node into a 404 so the property actions above never work on null.
        /// </summary>
        private TranslationNode EnsureNode(int id)
        {
            var node = nodeService.Get(id);
            if (node == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return node;
        }

        [HttpPost]
        public bool CloneNode( int id, CloneNodeOptions options)
        {
            // Returns false for id 0, for missing content or when the source culture has no name,
            // which in Umbraco usually means that culture variant does not exist.
            if (id == 0) return false; 

            var content = contentService.GetById(id);
            if (content == null ) return false;

            var name = content.GetCultureName( options.Source );
            if (string.IsNullOrWhiteSpace(name))
            {
                return false; 
            }

            content.SetCultureName(name, options.Target);

            // Only culture-variant properties are copied; a property with a null source value
            // keeps its existing target value.
            foreach (var prop in content.Properties.Where(x => x.PropertyType.VariesByCulture()))
            {
                var value = prop.GetValue(options.Source);
                if ( value != null)
                {
                    prop.SetValue(value, options.Target);
                }
            }

            // The content is saved, not published; the result reflects only the save's success.
            return this.contentService.Save(content).Success; 
        }

        /// <summary>
        /// Ids lists the content or dictionary ids to process, where -1 has a special meaning in
        /// CreateDictionaryNodes; Options carries the shared creation settings.
        /// </summary>
        public class NodeCreateRequest
        {
            public List<int> Ids { get; set; }
            public NodeCreateModel Options { get; set; }

        }

    }

}
