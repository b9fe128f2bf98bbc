/*
 * Describes one content node for JSON exchange: its id, tree level and path, a flag for including
 * children, a readable path, and the key and name of the set it belongs to. DefaultNamingStrategy
 * keeps the untagged property names as declared, while the JsonProperty attributes rename the
 * others to tm_-prefixed keys.
 */
using System;
using System.Net.Http;
using System.Web.Http;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Services;


using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Events;
using Umbraco.Core.IO;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Web.Models.ContentEditing;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public class ContentNode
    {
        public int Id { get; set; }
        [JsonProperty("tm_includeChildren")]
        public bool IncludeChildren { get; set; }
        public int Level { get; set; }
        public string Path { get; set; }
        [JsonProperty("tm_friendlyPath")]
        public string FriendlyPath { get; set; }

        /// <summary>
        /// Stays Guid.Empty when the incoming JSON has no tm_setKey.
        /// </summary>
        [JsonProperty("tm_setKey")]
        public Guid SetKey { get; set; }
        [JsonProperty("tm_setName")]
        public string SetName { get; set; }
    }
}
