/*
 * One translatable property of a node, linked to it by NodeKey and placed by Group and SortOrder,
 * holding the source and target TranslationValue for its Alias.
 */
using Newtonsoft.Json;
using System;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationProperty : TranslationEntity
    {
        public Guid NodeKey { get; set; }

        public string Alias { get; set; }

        public string Group { get; set; }

        public int SortOrder { get; set; }

        public TranslationValue Source { get; set; }
        public TranslationValue Target { get; set; }
    }
}
