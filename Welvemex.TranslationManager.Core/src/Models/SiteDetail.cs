/*
 * Pairs a site id with its culture; CultureName is the member to use, CultureId being marked
 * obsolete in its favour.
 */
using Newtonsoft.Json;
using System;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class SiteDetail
    {
        public int SiteId { get; set; }

        [Obsolete("use CultureName")]
        public int CultureId { get; set; }
        public string CultureName { get; set; }
    }
}
