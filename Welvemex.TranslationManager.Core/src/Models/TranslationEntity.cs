/*
 * Base types for stored models: TranslationEntity supplies an int Id and TranslationKeyEntity adds
 * a Guid Key, giving jobs, nodes, sets and notification settings both identifiers.
 */
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public abstract class TranslationEntity
    {
        public int Id { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public abstract class TranslationKeyEntity : TranslationEntity
    {
        public System.Guid Key { get; set; }
    }
}
