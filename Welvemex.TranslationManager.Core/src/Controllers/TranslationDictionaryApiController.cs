/*
 * Backoffice Web API that answers a status check, creates dictionary translation nodes for a
 * translation set, and lists root dictionary items. The node and set services are taken from
 * TranslationManagerContext.Current once, when the controller is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using Newtonsoft.Json;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [PluginController("TranslationManager")]
    public class TranslationDictionaryApiController : UmbracoAuthorizedApiController
    {
        private readonly TranslationNodeService _nodeService;
        private readonly TranslationSetService _setService;
        public TranslationDictionaryApiController()
        {
            _nodeService = TranslationManagerContext.Current.NodeService;
            _setService = TranslationManagerContext.Current.SetService;
        }

        /// <summary>
        /// Always returns true, so a client can use it to check that the controller is reachable by
        /// an authorised backoffice user.
        /// </summary>
        [HttpGet]
        public bool GetServiceStatus()
        {
            return true;
        }

        [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
        public class CreateDictionaryOptions
        {
            public SiteDetail[] Sites { get; set; }
            public int[] Items { get; set; }
        }

        /// <summary>
        /// Returns how many nodes CreateAndSaveDictionaryNodes produced for the given sites and
        /// dictionary item ids, or -1 when no set has that id, so a client can tell a missing set
        /// from zero created nodes.
        /// </summary>
        [HttpPost]
        public int CreateDictionaryNodes(int setId, CreateDictionaryOptions options)
        {
            var translationSet = _setService.GetById(setId);

            if (translationSet != null)
            {
                return _nodeService.CreateAndSaveDictionaryNodes(translationSet, options.Sites, options.Items).Count();
            }
            return -1;
        }

        /// <summary>
        /// Returns only the top-level dictionary items from Umbraco's localization service, without
        /// their children.
        /// </summary>
        [HttpGet]
        public IEnumerable<IDictionaryItem> GetRootItems()
        {
            return Services.LocalizationService.GetRootDictionaryItems();
        }

    }
}
