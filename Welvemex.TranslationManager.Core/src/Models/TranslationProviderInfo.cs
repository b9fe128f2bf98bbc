/*
 * Describes a translation provider: its name, Guid key, views and a free-form settings dictionary
 * with untyped object values, serialized under unchanged member names.
 */
using Welvemex.TranslationManager.Core.Providers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationProviderInfo
    {
        public string Name { get; set; }

        public Guid Key { get; set; }

        public TranslationProviderViews Views { get; set; }

        public IDictionary<string, object> Settings { get; set; }
    }
}
