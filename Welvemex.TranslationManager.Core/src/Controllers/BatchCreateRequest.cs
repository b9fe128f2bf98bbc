/*
 * Request body that pairs a list of item ids with one CreateOptions applying to all of them, with
 * JSON keys kept as declared.
 */
using System.Collections.Generic;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class BatchCreateRequest
    {
        public List<int> Ids { get; set; }
        public CreateOptions Options {get;set;}
    }
}
