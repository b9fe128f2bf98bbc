/*
 * Request models for creating translation content. CreateOptions carries whether to include
 * children and unpublished items, the sites chosen for each translation set and a client id, and
 * SetSiteDetail ties one set id to its sites.
 */
using System.Net.Http;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using Umbraco.Core;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;
using Newtonsoft.Json;
using Welvemex.TranslationManager.Core.Providers;

namespace Welvemex.TranslationManager.Core.Controllers 
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class CreateOptions
    {
        public bool Children { get; set; }
        public bool Unpublished { get; set; }
        public SetSiteDetail[] Sites { get; set; }

        public string ClientId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class SetSiteDetail
    {
        public int SetId { get; set; }
        public SiteDetail[] Sites { get; set; }
    }
}
