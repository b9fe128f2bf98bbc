/*
 * Named group of translation properties whose constructor derives a file-name-safe Name and a
 * readable DisplayName from one input string, starting with an empty Properties list.
 */
using System.Collections.Generic;
using Umbraco.Core;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationPropertyGroup
    {

        public TranslationPropertyGroup(string name)
        {
            this.Name = name.ToSafeFileName();
            this.DisplayName = name;
            // Blank names and "nodeProps" in any letter case display as "Properties"; e.g.
            // "NodeProps" keeps its ToSafeFileName result as Name.
            if (name.IsNullOrWhiteSpace() || name.InvariantEquals("nodeProps"))
            {
                this.DisplayName = "Properties";
            }

            this.Properties = new List<TranslationProperty>();
        }

        public string Name { get; set; }

        public int SortOrder { get; set; }

        public string DisplayName { get; set; }

        public List<TranslationProperty> Properties { get; set; }

    }
}
