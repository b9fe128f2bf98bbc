/*
 * Holds a node-creation request: the set id, whether unpublished content is included, the target
 * sites, a default node status and a client id.
 */
using Welvemex.TranslationManager.Core.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public class NodeCreateModel
    {
        public int SetId { get; set; }
        public bool IncludeUnpublished { get; set; }
        public SiteDetail[] Sites { get; set; }
        public NodeStatus DefaultStatus { get; set; }
        public string ClientId { get; set; }
    }
}
