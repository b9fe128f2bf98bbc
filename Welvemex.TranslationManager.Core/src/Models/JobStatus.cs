using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Welvemex.TranslationManager.Core.Models
{
    /// <summary>
    /// job status values.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobStatus
    {
        /// <summary>
        /// Gaps leave room for new statuses, and range queries compare the numbers. Serialised by
        /// name, so renaming breaks stored JSON.
        /// </summary>
        Created = 0,
        Submitted = 1,
        Returned = 5,
        Partial = 10,
        Received = 15,
        PartialApproved = 16,
        Reviewing = 19,
        Accepted = 20,
        /// <summary>
        /// Bound for comparisons: a job below it is still being translated or reviewed.
        /// </summary>
        Compolete = 25,
        Closed = 30,
        Error = 31,
        /// <summary>
        /// Equals 32, one past Error, and works as an upper bound.
        /// </summary>
        STATUSMAX
    }	
}
