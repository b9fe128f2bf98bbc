/*
 * Adds page number and page size to the inherited grid request; JSON keeps property names
 * unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public class PagedResultRequest : ResultRequest
    {
        public int PageNo { get; set; }

        public int PageSize { get; set; }
    }
}
