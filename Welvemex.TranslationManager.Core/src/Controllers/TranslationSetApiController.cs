/*
 * Serves the back-office API for translation sets: licence checks, set lookup by id, key, node or
 * target node, saving and deleting sets, culture lists, and per-set notification settings. Most of
 * the work is passed to the injected services, and the controller adjusts data on the way in and
 * out. Without a valid licence, the lists that go through OrderSetsAndSites are cut to the first
 * set, with one site in it. In that case SaveSettings keeps only the first target site, saves, and
 * then throws. Site lists in every returned set list are sorted by culture display name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

using Welvemex.TranslationManager.Core.Licencing;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Services;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Configuration;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Entities;
using Umbraco.Core.Services;
using Umbraco.Web.Mvc;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [PluginController("TranslationManager")]
    public class TranslationSetApiController : TranslationApiController
    {
        private readonly TranslationSetService setService;
        private readonly TranslationNodeService nodeService;
        private readonly TranslationJobService jobService;
        private readonly TranslationLicenceService licenceService;

        private readonly TranslationProviderCollection providers;

        private readonly ILocalizationService localizationService;
        private readonly IContentService contentService;
        private readonly IDomainService domainService;

        public TranslationSetApiController(
            TranslationSetService setService,
            TranslationNodeService nodeService,
            TranslationJobService jobService,
            TranslationLicenceService licenceService,
            TranslationProviderCollection providers,
            ILocalizationService localizationService,
            IContentService contentService,
            IDomainService domainService
            )
        {
            this.setService = setService;
            this.nodeService = nodeService;
            this.jobService = jobService;
            this.licenceService = licenceService;

            this.providers = providers;

            this.localizationService = localizationService;
            this.contentService = contentService;
            this.domainService = domainService;
        }

        [HttpGet]
        public bool IsLicenced()
            => licenceService.IsValidForHost();

        [HttpGet]
        public LicenceState ValidLicence()
            => licenceService.GetLicenceState();

        [HttpGet]
        public string LicenceStatus()
        {
            try
            {
                var state = licenceService.GetLicenceState();
                // Relies on the enum's order: any state at or above Valid counts as valid.
                if (state >= LicenceState.Valid)
                    return "valid";

                if (state == LicenceState.DomainInvalid)
                    return "domain-invalid";

                var licence = licenceService.GetLicenceInfo();

                // A licence whose key and domains both equal "local", ignoring case, is reported
                // as valid even though its state is below Valid.
                if (licence?.Key != null && licence?.Domains != null
                    && licence.Key.InvariantEquals("local")
                    && licence.Domains.InvariantEquals("local"))
                    return "valid";

                // If no usable licence is found, a local request host gets "no-local" and any
                // other host gets "no".
                if (licenceService.isLocalHost(Request.RequestUri.Host))
                    return "no-local";

                return "no";
            }
            catch (Exception ex)
            {
                // Any failure while checking is logged as a warning and reported as "no" instead
                // of being raised.
                Logger.Warn<TranslationSetApiController>("Problem checking licence: {0}", ex.ToString());
                return "no";
            }
        }

        [HttpGet]
        public IEnumerable<TranslationSet> List()
            => OrderSetsAndSites(setService.GetAll());

        [HttpGet]
        public bool IsInAnyMaster(int id)
        {
            // Looks the id up as any entity, not only content; an unknown id gives false.
            var item = Services.EntityService.Get(id);
            if (item == null)
                return false; 

            if (setService.IsInAnyMasterSet(item))
                return true;

            return false;
        }


        [HttpGet]
        public TranslationSet Get(int id)
        {
            // Ids of zero or below return null without calling the service.
            if (id > 0)
                return setService.Get(id);

            return null;
        }


        [HttpGet]
        public TranslationSet GetByKey(Guid id)
            => setService.GetByKey(id);

        [HttpGet]
        public IEnumerable<TranslationSet> GetByNode(int id)
        {
            var content = contentService.GetById(id);
            // Unknown content returns null, not an empty list.
            if (content == null) return null;

            return OrderSetsAndSites(setService.GetSetsByPath(content.Path));
        }

        [HttpGet]
        public IEnumerable<TranslationSet> GetByTargetNode(int id)
        {
            var content = contentService.GetById(id);
            if (content == null) return null;

            return OrderSetsAndSites(setService.GetSetsByTargetPath(content.Path));
        }

        [HttpPost]
        public IEnumerable<TranslationTargetInfo> CheckTargets(int id)
        {
            var content = contentService.GetById(id);
            return setService.CheckTargets(content);
        }

        [HttpDelete]
        public bool Delete(int id)
        {
            // Returns true whenever the service call comes back; failures show up only as
            // exceptions.
            setService.Delete(id);
            return true;
        }


        public int SaveSettings(int id, TranslationSet set)
        {
            if (set == null)
                throw new ArgumentNullException("set");

            // With exactly one master site, its id and culture are copied onto the set; with none
            // or several, MasterId and Culture keep what the client sent.
            if (set.MasterSite.Length == 1)
            {
                set.MasterId = set.MasterSite[0].Id;
                var ci = CultureInfo.GetCultureInfo(set.MasterSite[0].CultureName);
                if (ci != null)
                    set.Culture = ci.ToCultureInfoView();
            }

            bool sendError = false;
            // Without a licence, a set with three target sites is cut to its first site, the
            // trimmed set is still saved, and the error is thrown afterwards. The caller then gets
            // an exception even though the data was stored.
            if (!licenceService.IsValidForHost() && set.Sites.Count > 1)
            {
                set.Sites = set.Sites.Take(1).ToList();
                sendError = true;
            }

            // tidy up the cultures if we are in a multi-data sort of place
            foreach (var site in set.Sites)
            {
                // Rebuilds each site's Culture from its CultureName, so the saved view always
                // matches the name.
                site.Culture = CultureInfo.GetCultureInfo(site.CultureName).ToCultureInfoView();
            }

            var savedSet = setService.Save(set);

            // Thrown only after Save has run, so the trimmed set is already stored.
            if (sendError)
                throw new ArgumentOutOfRangeException("You can only have one target language whithout a licence");

            return savedSet.Id;
        }

        /// <summary>
        /// Builds a map keyed by each provider's Guid as a string, holding its name and its
        /// zero-based position; for example, the second provider gets sortOrder 1.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> GetProviderList()
        {
            var plist = new Dictionary<string, Dictionary<string, object>>();

            var count = 0;

            foreach (var p in providers)
            {
                plist.Add(p.Key.ToString(), new Dictionary<string, object>
                {
                    { "value", p.Name },
                    { "sortOrder", count }
                });

                count++;
            }

            return plist;
        }


        [HttpGet]
        public IEnumerable<CultureInfoView> GetCultures()
            => setService.GetAllCultures();

        [HttpGet]
        public IEnumerable<CultureInfoView> GetInstalledCultures()
            => localizationService.GetAllLanguages().Select(x => x.CultureInfo.ToCultureInfoView());

        /// <summary>
        ///  get's the cultures associated with a node, via it's domains, 
        ///  or it's available cultures.
        /// </summary>
        [HttpGet]
        public IEnumerable<CultureInfoView> GetContentInfo(int id)
        {
            var cultures = new List<CultureInfoView>();

            var domains = domainService.GetAssignedDomains(id, true);
            foreach ( var domain in domains)
            {
                // Domains with no language ISO code add no culture.
                if (string.IsNullOrWhiteSpace(domain.LanguageIsoCode))
                    continue;

                var ci = CultureInfo.GetCultureInfo(domain.LanguageIsoCode);
                if ( ci != null)
                {
                    var culture = ci.ToCultureInfoView();
                    // Contains skips a view already added, so two domains with the same language
                    // give one entry.
                    if (culture != null && !cultures.Contains(culture))
                        cultures.Add(culture);
                }
            }

            // Falls back to the content's available cultures only when no domain supplied a
            // culture.
            if (cultures.Count == 0)
            {
                var content = contentService.GetById(id);
                if (content != null)
                {
                    foreach (var culture in content.AvailableCultures)
                    {
                        var ci = CultureInfo.GetCultureInfo(culture);
                        var tcul = ci.ToCultureInfoView();
                        if ( tcul != null && !cultures.Contains(tcul))
                            cultures.Add(tcul);
                    }
                }
            }

            return cultures;
        }

        /// <summary>
        ///  when we return sets, we also need to order the sites
        ///  and make sure the culture displayed property is sorted
        /// </summary>
        private IEnumerable<TranslationSet> OrderSetsAndSites(IEnumerable<TranslationSet> sets)
        {
            // The licence is checked once per call, and the result applies to every set.
            bool state = IsLicenced();

            if ( sets != null && sets.Any() ) { 
                foreach ( var set in sets )
                {
                    // Sites with no Culture sort under the text "blank" among the display names.
                    set.Sites = set.Sites.OrderBy(x => x.Culture?.DisplayName ?? "blank").ToList();

                    if ( !state )
                        set.Sites = set.Sites.Take(1).ToList();
                }

                // Without a licence, only the first set is returned, wrapped as a one-item
                // sequence.
                if (!state)
                    sets = sets.FirstOrDefault().AsEnumerableOfOne();

                return sets;
            }

            // Null or empty input gives an empty sequence, never null.
            return Enumerable.Empty<TranslationSet>();
        }


        [HttpGet]
        public TranslationSetNotifications GetNotifySettings(Guid id)
        {
            var settings = setService.GetNofifySettings(id);

            // When nothing is stored, defaults are built from the core Notify settings, with
            // Inherit and NotifyCreator on. These defaults are only returned, not saved.
            if ( settings == null)
            {
                settings = new TranslationSetNotifications { 
                    SetKey = id,
                    Inherit = true,
                    Pending = Current.Configs.Translate().GetCoreSetting("Notify/Pending", string.Empty),
                    Submitted = Current.Configs.Translate().GetCoreSetting("Notify/Submitted", string.Empty),
                    Received = Current.Configs.Translate().GetCoreSetting("Notify/Received", string.Empty),
                    Approved = Current.Configs.Translate().GetCoreSetting("Notify/Approved", string.Empty),
                    NotifyCreator = true
                };
            }

            return settings;
        }

        [HttpPost]
        public TranslationSetNotifications SaveNotifySettings(TranslationSetNotifications settings)
        {
            // Null settings return null without calling the service.
            if ( settings != null)
            {
                return setService.SaveNotifySettings(settings);
            }

            return null;
        }

        /// <summary>
        /// Pairs a site name with a linked flag, serialized with property names as declared.
        /// </summary>
        [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
        public class TargetInfoView
        {
            public string SiteName { get; set; }
            public bool Linked { get; set; }
        }
    }
}
