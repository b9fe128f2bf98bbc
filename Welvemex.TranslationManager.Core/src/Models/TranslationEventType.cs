using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Welvemex.TranslationManager.Core.Models
{

    /// <summary>
    /// Event types.
    /// the text is used to described the types on the graph, and they are filterable
    /// so do not change the values - or existing event types will be missed. 
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TranslationEventType
    {
        /// <summary>
        /// Implicitly 0.
        /// </summary>
        None,

        // create 
        Created = 10,

        // positive event - updates tend to be automatic if a page has been checked
        Updated = 15,
        /// <summary>
        /// Numbers are grouped by kind: 10s create, 40s outbound, 50s negative, 100 error and 1000
        /// custom.
        /// </summary>
        Checked = 20,

        // outbound
        Submitted = 40,

        // inbound (positive)
        Approved = 45,
        /// <summary>
        /// Follows Approved, so it is 46.
        /// </summary>
        Published = 46,

        // negative.
        Cancelled = 50,
        Archived = 51,
        Removed = 55,

        // delete and reset.
        Deleted = 60,
        Reset = 70,

        // errors.
        Error = 100,

        // custom.
        Custom = 1000
    }
}
