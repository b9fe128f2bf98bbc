/*
 * Manages translation sets, each a master content node plus the target sites it is translated
 * into, and answers path-based questions about which set or site a content item belongs to. Sets
 * are read through LoadAll into a per-instance cache that Save and Delete refresh. Lookups compare
 * a set's MasterId or site ids against the integer ids in an item's comma-separated path. Without
 * a valid host licence, reads are narrowed to the first set and its first site, and Save refuses a
 * second set or a second site. Saving also records a relation from the master node to each target
 * site node, which CheckTargets later follows to find the copies an item has under each set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welvemex.TranslationManager.Core.Licencing;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Persistance.Repositories;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.Services
{
    public class TranslationSetService : TranslationServiceKeyBase<TranslationSet>
    {
        private readonly TranslationLicenceService licenceService;
        private readonly ITranslationSetRepository setRepository;
        private readonly ITranslationSetNoficiationsRepository setNotifyRepository;
        private readonly TranslationRelationService relationService;
        private readonly IContentService contentService;

        /// <summary>
        /// Sets loaded by LoadAll. Null until the first load, then reused by every lookup until
        /// Save or Delete reloads it with skipCache.
        /// </summary>
        private List<TranslationSet> cachedSets;

        /// <summary>
        /// setRepository is handed to the base class, which also keeps it as keyRepo, so GetByKey
        /// and this class's own field use the same repository.
        /// </summary>
        public TranslationSetService(IContentService contentService, IScopeProvider scopeProvider, ITranslationSetRepository setRepository,
            ITranslationSetNoficiationsRepository setNotifyRepository, 
            TranslationRelationService relationService,
            ILogger logger,
            TranslationLicenceService licenceService) : base(scopeProvider, setRepository, logger)
        {
            this.contentService = contentService;
            this.licenceService = licenceService;
            this.setRepository = setRepository;
            this.relationService = relationService;
            this.setNotifyRepository = setNotifyRepository;
        }


        /// <summary>
        /// Returns the cached sets unless skipCache is set or nothing is cached yet; otherwise it
        /// reloads from the base GetAll and stores the full result in cachedSets. When the host
        /// licence is not valid, the first set has its Sites cut to one and only that set is
        /// returned.
        /// </summary>
        private IEnumerable<TranslationSet> LoadAll(bool skipCache = false)
        {
            if ((!skipCache) && (cachedSets != null))
                return cachedSets;

            cachedSets = base.GetAll().ToList();
            if (!licenceService.IsValidForHost())
            {
                // make this unlicenced version
                var oneSet = cachedSets.FirstOrDefault();
                if (oneSet != null)
                {
                    // This replaces Sites on the set object held in cachedSets, so later reads of
                    // that same object also see a single site.
                    oneSet.Sites = LicencedSites(oneSet).ToList();
                    return oneSet.AsEnumerableOfOne();
                }
            }

            return cachedSets;
        }

        /// <summary>
        /// Without a valid licence yields only the set's first site; with one, the set's full site
        /// list.
        /// </summary>
        private IEnumerable<TranslationSetSite> LicencedSites(TranslationSet set)
        {
            if (!licenceService.IsValidForHost())
            {
                // make this licenced to one
                return set.Sites.FirstOrDefault().AsEnumerableOfOne();
            }
            else
            {
                return set.Sites;
            }
        }


        /// <summary>
        /// With a licence this is the base result for the given ids. Without one it is only the
        /// first set of that result, or the empty result unchanged. LoadAll calls base.GetAll
        /// directly, so it bypasses this override and applies its own trimming.
        /// </summary>
        public override IEnumerable<TranslationSet> GetAll(params int[] ids)
        {
            if (licenceService.IsValidForHost())
                return base.GetAll(ids);
            else
            {
                var sets = base.GetAll(ids);
                if (sets.Any())
                    // make it only return the first one. 
                    return sets.FirstOrDefault().AsEnumerableOfOne();
                else
                    return sets;
            }
        }

        /// <summary>
        /// Checks the item, enforces the licence limits, links the master node to each target site
        /// through the relation service, then saves and reloads the cache.
        /// </summary>
        public override TranslationSet Save(TranslationSet item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // A set needs a master content node; MasterId 0 means none is set.
            if (item.MasterId == 0)
                throw new ArgumentException(nameof(item.MasterId));

            // Unlicensed: a new set (Id 0) is refused once any set exists, e.g. a count of 1 with
            // Id 0 throws, while re-saving an existing set is allowed. A set may also hold at most
            // one site.
            if (!licenceService.IsValidForHost())
            {
                var count = LoadAll().Count();

                if (item.Id == 0 && count > 0)
                    throw new NotSupportedException("You cannot create more than one Set without a licence");

                if (item.Sites.Count > 1)
                    throw new NotSupportedException("Unlicenced sites can only have one target site");
            }

            if (item.Sites != null)
            {
                // Relations are only added when the master node exists as content. The master's
                // existing relations are read once and then checked for each site.
                if (contentService.GetById(item.MasterId) != null)
                {
                    var relations = relationService.GetByParentId(item.MasterId).ToList();
                    foreach (var site in item.Sites)
                    {
                        // The master itself and site ids with no content are skipped. A relation
                        // is saved only when none already points to that site, so saving the same
                        // set twice does not duplicate relations.
                        if (site.Id != item.MasterId && contentService.GetById(site.Id) != null)
                        {
                            if (!relations.Any(x => x.ChildId == site.Id))
                            {
                                relationService.Save(item.MasterId, site.Id);
                            }
                        }
                    }
                }
            }

            // A null or blank Properties value is stored as an empty string.
            if (item.Properties.IsNullOrWhiteSpace())
                item.Properties = "";

            var result = base.Save(item);
            // Reload so later lookups see the saved set rather than the cached list from before
            // the save.
            LoadAll(true);
            return result;

        }

        /// <summary>
        /// Gathers the culture of every site in the loaded sets, ordered by name within each set,
        /// then keeps one entry per culture name. When two sites share a name, the first one met is
        /// kept.
        /// </summary>
        public IEnumerable<CultureInfoView> GetSetCultures()
        {
            List<CultureInfoView> cultureList = new List<CultureInfoView>();

            var isValid = licenceService.IsValidForHost();
            foreach( var set in LoadAll())
            {
                cultureList.AddRange(set.Sites.Select(x => x.Culture).OrderBy(c => c.Name).ToList());
            }

            return cultureList.DistinctBy(x => x.Name);
        }

        /// <summary>
        /// Lists every neutral culture known to .NET, independent of any set.
        /// </summary>
        public IEnumerable<CultureInfoView> GetAllCultures()
        {
            return CultureInfo.GetCultures(CultureTypes.NeutralCultures).Select(x => x.ToCultureInfoView());
        }

        /// <summary>
        /// Finds the sets whose master node is the item at this path or one of its ancestors, e.g.
        /// path "-1,1050,1063" matches a set with MasterId 1050. The result is materialised with
        /// ToList.
        /// </summary>
        public IEnumerable<TranslationSet> GetSetsByPath(string path)
        {
            if (path.IsNullOrWhiteSpace())
                return Enumerable.Empty<TranslationSet>();

            var all = LoadAll();
            if (all == null)
                return Enumerable.Empty<TranslationSet>();

            var Ids = GetPathIds(path);
            return all.Where(x => Ids.Contains(x.MasterId)).ToList();
        }

        /// <summary>
        /// Finds sets in which any target site lies on the path, so the item is that site or below
        /// it. Unlike GetSetsByPath, the result is filtered lazily each time it is enumerated.
        /// </summary>
        public IEnumerable<TranslationSet> GetSetsByTargetPath(string path)
        {
            // See if we are contained in a complete target Path
            if (path.IsNullOrWhiteSpace())
                return Enumerable.Empty<TranslationSet>();

            var all = LoadAll();
            
            if (all == null)
                return Enumerable.Empty<TranslationSet>();

            var Ids = GetPathIds(path);
            return all.Where(x => x.Sites.Any(y => Ids.Contains(y.Id)));
        }

        /// <summary>
        /// Returns the first site whose id appears on the path, or null when the path is under none
        /// of them.
        /// </summary>
        public TranslationSetSite GetTargetSite(IEnumerable<TranslationSetSite> sites, string path)
        {
            var Ids = GetPathIds(path);
            return sites.FirstOrDefault(x => Ids.Contains(x.Id));
        }

        public TranslationSetSite  GetTargetSite(TranslationSet set, string path)
        {
            var Ids = GetPathIds(path);
            return set.Sites.FirstOrDefault(x => Ids.Contains(x.Id));
        }

        /// <summary>
        /// Null when the path is not inside any of the set's sites.
        /// </summary>
        public CultureInfoView GetTargetCulture(TranslationSet set, string path)
        {
            return GetTargetSite(set, path)?.Culture;
        }
       
        /// <summary>
        /// Follows the relations saved with the entity as parent. For each related node that still
        /// exists as content, it records every set and target site that node sits under, marked
        /// Valid.
        /// </summary>
        private IEnumerable<TranslationTargetInfo> GetRelatedTargets(IUmbracoEntity entity)
        {
            if (entity == null)
                return Enumerable.Empty<TranslationTargetInfo>();

            List<TranslationTargetInfo> list = new List<TranslationTargetInfo>();
            var relations = relationService.GetByParentId(entity.Id);
            foreach (var r in relations)
            {
                var content = contentService.GetById(r.ChildId);
                if (content != null)
                {
                    var targetSets = GetSetsByTargetPath(content.Path);
                    foreach (var tSet in targetSets)
                    {
                        var target = GetTargetSite(tSet, content.Path);
                        if (target != null)
                        {
                            list.Add(new TranslationTargetInfo
                            {
                                SetId = tSet.Id,
                                SiteId = target.Id,
                                Valid = true
                            });
                        }
                    }
                }
            }

            return list;
        }

        public IEnumerable<TranslationTargetInfo> CheckTargets(IUmbracoEntity entity)
        {
            // we create a list of 'targets' so you know which sets will be 
            // affected. (so we can return a list of targets in the api call)
            if (entity == null)
                return Enumerable.Empty<TranslationTargetInfo>();

            List<TranslationTargetInfo> list = new List<TranslationTargetInfo>();

            var inSets = GetSetsByPath(entity.Path);
            // Relations are only followed when at least one set mastering this entity is not a
            // loopback set. The parent's relations are added as well as the entity's own.
            if (inSets.Any(x => !x.IsLoopbackSet()))
            {
                list.AddRange(GetRelatedTargets(entity));


                // if we are a culture variant entity, we can get related by parent
                var parent = contentService.GetParent(entity.Id);
                if (parent != null)
                    list.AddRange(GetRelatedTargets(parent));
            }

            // primary set sites, anyone under ours. 
            foreach (var set in inSets)
            {
                // The master site is always added as valid. Any other site gets an entry with
                // Valid false only if no entry for that site id came from the relations. For
                // example, a related copy under site 2000 leaves site 2000 valid, while site 3000
                // with no copy is added as invalid. The check matches site id only, across all
                // sets.
                foreach (var site in set.Sites)
                {
                    if (site.Id == set.MasterId)
                    {
                        list.Add(new TranslationTargetInfo
                        {
                            SetId = set.Id,
                            SiteId = site.Id,
                            Valid = true
                        });
                    }
                    else if (!list.Any(x => x.SiteId == site.Id))
                    {
                        list.Add(new TranslationTargetInfo
                        {
                            SetId = set.Id,
                            SiteId = site.Id,
                            Valid = false
                        });
                    }
                }
            }

            // Keeps one entry per site and set pair, the first one added.
            return list.DistinctBy(x => $"{x.SiteId}_{x.SetId}");
        }

        /// <summary>
        /// True when the master node of any loaded set is on the item's path.
        /// </summary>
        public bool IsInAnyMasterSet(IUmbracoEntity item)
        {
            if (item == null)
                return false;

            var all = LoadAll();
            var Ids = GetPathIds(item.Path);
            return all.Any(x => Ids.Contains(x.MasterId));
        }

        /// <summary>
        /// Matches only a set whose Id equals siteId and whose master node is on the item's path. A
        /// null item or a siteId of 0 gives false.
        /// </summary>
        public bool IsInMasterSet(IUmbracoEntity item, int siteId)
        {
            if (item == null || siteId == 0)
                return false;

            var all = LoadAll();
            var Ids = GetPathIds(item.Path);            
            return all.Any(x => x.Id == siteId && Ids.Contains(x.MasterId));
        }

        public bool IsInTargetSite(TranslationSetSite site, IUmbracoEntity item)
        {
            if (item == null)
                return false;

            return IsInTargetSite(site, item.Path);
        }

        /// <summary>
        /// An Umbraco path ends with the node's own id, so the site's own node counts as inside the
        /// site.
        /// </summary>
        public bool IsInTargetSite(TranslationSetSite site, string path)
        {
            // if something is in the target site path we are 'in' that target site. 
            return GetPathIds(path).Contains(site.Id);
        }

        /// <summary>
        /// True when the item is a target site node, or lies under one, in any loaded set.
        /// </summary>
        public bool IsTargetInAnySet(IUmbracoEntity item)
        {
            if (item == null)
                return false;

            var all = LoadAll();
            if (all == null)
                return false;

            var Ids = GetPathIds(item.Path);
            return all.Any(x => x.Sites.Any(y => Ids.Contains(y.Id)));
        }

        public override void Delete(int id)
        {
            base.Delete(id);

            LoadAll(true); // update the cache
        }

        /// <summary>
        /// Splits a path such as "-1,1050,1063" into its integer ids. A part that is not an integer
        /// makes int.Parse throw.
        /// </summary>
        private IEnumerable<int> GetPathIds(string path)
        {
            return path.ToDelimitedList().Select(x => int.Parse(x));
        }

        public TranslationSetNotifications GetNofifySettings(Guid setKey)
        {
            // The read runs inside a scope that is not marked complete; no change is made here.
            using (var scope = scopeProvider.CreateScope())
            {
                return setNotifyRepository.GetBySetKey(setKey);
            }
        }

        /// <summary>
        /// Keeps one settings record per set key. If one already exists under a different Id, the
        /// incoming settings take over its Id and Key so Save updates that record. For example, an
        /// existing Id of 7 and an incoming Id of 0 becomes an update of record 7.
        /// </summary>
        public TranslationSetNotifications SaveNotifySettings(TranslationSetNotifications settings)
        {
            // autoComplete commits the save when the scope is disposed.
            using (var scope = scopeProvider.CreateScope(autoComplete: true))
            {
                var existing = setNotifyRepository.GetBySetKey(settings.SetKey);
                if (existing != null && existing.Id != settings.Id)
                {
                    settings.Id = existing.Id;
                    settings.Key = existing.Key;
                }

                return setNotifyRepository.Save(settings);
            }
        }


    }
}
