using Umbraco.Core.Events;
using Umbraco.Core.Services;
using Umbraco.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welvemex.TranslationManager.Core.Models
{
    /// <summary>
    /// base public interface for the Translation Providers settings 
    /// Serialised by JSON.NET
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public interface ITranslationManagerSettings
    {
        /// <summary>
        /// Serialised with default naming, so property names keep their case in the JSON.
        /// </summary>
        string Name { get; }
        string View { get; }

    }
}
