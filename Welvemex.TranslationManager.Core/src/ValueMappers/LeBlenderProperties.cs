using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Core;
using Umbraco.Core.Models;

using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// Shape of one editor entry in the stored JSON. The JsonProperty strings must match the stored
    /// keys; renaming the C# members does not change the JSON, but changing those strings does.
    /// </summary>
    public class LeBlenderProperties
    {
        /// <summary>
        /// guid for the editor.
        /// </summary>
        [JsonProperty("dataTypeGuid")]
        public string DataTypeGuid { get; set; }

        /// <summary>
        /// visible editor name.
        /// </summary>
        [JsonProperty("editorName")]
        public string Name { get; set; }

        /// <summary>
        /// the editor alias - why we need the editor alias is we currently
        /// save doctypes by alias not by item - so we could be told, to map to 
        /// a doctype which might not exsit when you go to save the info back
        /// (like if you alais / delate it )
        /// </summary>
        [JsonProperty("editorAlias")]
        public string Alias { get; set; }

        /// <summary>
        /// value of property to translate
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }
    }
}
