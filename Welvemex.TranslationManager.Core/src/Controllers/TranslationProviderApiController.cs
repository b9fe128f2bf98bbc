/*
 * Exposes the registered translation providers over Web API, for listing them, fetching one with
 * its settings, and reading or saving those settings. Providers are found by their Guid key.
 * Settings are stored in configuration under the provider's Alias, so a read and a write for the
 * same key use the same entry. Saving writes the settings and then calls Reload on that provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;

using Umbraco.Core.Composing;
using Umbraco.Core.Configuration;
using Umbraco.Web.Mvc;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [PluginController("TranslationManager")]
    public class TranslationProviderApiController : TranslationApiController
    {
        private readonly TranslationProviderCollection providers;

        public TranslationProviderApiController(
            TranslationProviderCollection providers)
            : base()
        {
            this.providers = providers;
        }

        [HttpGet]
        public IEnumerable<TranslationProviderInfo> GetProviders()
        {
            // The list leaves Settings empty; only GetProvider fills them, one provider at a time.
            return providers.Select(x => new TranslationProviderInfo
            {
                Name = x.Name,
                Key = x.Key,
                Views = x.Views,
            });
        }

        [HttpGet]
        public TranslationProviderInfo GetProvider(Guid id)
        {
            var item = providers.FirstOrDefault(x => x.Key == id);
            // An unknown key returns null rather than raising an error.
            if (item == null) 
                return null;

            return new TranslationProviderInfo
            {
                Name = item.Name,
                Key = item.Key,
                Views = item.Views,
                Settings = GetSettings(id)
            };
        }

        [HttpGet]
        public IDictionary<string, object> GetSettings(Guid id)
        {
            var provider = providers.GetProvider(id);
            if ( provider != null)
                return Current.Configs.Translate().GetProviderSettings(provider.Alias);

            // An unknown key gives an empty dictionary, so this method never returns null itself.
            return new Dictionary<string, object>();
        }

        [HttpPost]
        public bool SaveSettings(Guid id, Dictionary<string, string> settings)
        {
            // Null or empty settings return false without touching configuration; false is also
            // returned when no provider matches the key.
            if ( settings != null 
                    && settings.Any()) { 

                var provider = providers.GetProvider(id);
                if (provider != null)
                {
                    Current.Configs.Translate().SaveProviderSettings(provider.Alias, settings);
                    provider.Reload();
                    return true;
                }
            }

            return false;
        }
    }
}
