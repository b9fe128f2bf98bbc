using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NodeStatus
    {
        /// <summary>
        /// Sits below Open at -1.
        /// </summary>
        WorkingItem = -1,
        /// <summary>
        /// Numbered 0 to 7 in workflow order.
        /// </summary>
        Open = 0,
        InProgress = 1,
        Updated = 2,
        Reviewing = 3,
        Approved = 4,
        Rejected = 5,
        Closed = 6,
        Error = 7,
        /// <summary>
        /// Set by a translator: some values are still untranslated, or all of them are done.
        /// </summary>
        PartiallyComplete = 8,
        Translated = 9,
        /// <summary>
        /// Bounds for comparisons, not set on nodes: above Cancelled a node is no longer pending,
        /// and from Downloaded on its translation has come back.
        /// </summary>
        Cancelled = Open,
        Downloaded = Reviewing
    }
}
