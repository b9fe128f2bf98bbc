/*
 * Generic page of results with longs for counts; nothing here derives TotalPages, so e.g. 45 items
 * at 20 per page needs TotalPages set to 3 by whoever fills it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationPagedResult<TModel>
    {
        public long CurrentPage { get; set; }
        public long ItemsPerPage { get; set; }
        public long TotalItems { get; set; }
        public long TotalPages { get; set; }
        public IEnumerable<TModel> Items { get; set; }
    }
}
