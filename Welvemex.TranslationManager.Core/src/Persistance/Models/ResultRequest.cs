using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    /// <summary>
    /// model for sorting filtering and paging. grids we use
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public class ResultRequest
    {
        /// <summary>
        /// Filter values sent by the grid, keyed by field name.
        /// </summary>
        public IDictionary<string, string> Filters { get; set; }

        public string SortColumn { get; set; }

        /// <summary>
        /// Sort direction for SortColumn. It is passed through as a plain string.
        /// </summary>
        public string SortOrder { get; set; }

        // used to pick a range to show, i.e '//' or '#'
        public string RangeValue { get; set; }

        /// <summary>
        /// Lower and upper bounds of the range picked with RangeValue.
        /// </summary>
        public int RangeMinValue { get; set; }

        public int RangeMaxValue { get; set; }

    }
}
