using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Welvemex.TranslationManager.Core.Models
{
    /// <summary>
    /// A property value, possibly holding nested values keyed by name.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationValue
    {
        /// <summary>
        /// Leaves InnerValues null; the other constructors create an empty dictionary.
        /// </summary>
        public TranslationValue()
        {
        }

        public TranslationValue(string editorAlias)
        {
            EditorAlias = editorAlias;
            InnerValues = new Dictionary<string, TranslationValue>();
        }

        [System.Obsolete("Add path when creating a translation value")]
        public TranslationValue(string displayName, string editorAlias)
            : this(editorAlias)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Chains through the obsolete two-argument constructor, so the editor alias and inner
        /// dictionary are still set.
        /// </summary>
        public TranslationValue(string displayName, string editorAlias, string path)
            : this(displayName, editorAlias)
        {
            this.Path = path;
        }

        [System.Obsolete ("Add path when creating a translation value")]
        public TranslationValue(string displayName, string editorAlias, int sortOrder)
            : this(displayName, editorAlias)
        {
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Sets path, then sort order, on top of the three-argument constructor.
        /// </summary>
        public TranslationValue(string displayName, string editorAlias, string path, int sortOrder)
            : this(displayName, editorAlias, path)
        {
            SortOrder = sortOrder;
        }

        /// <summary>
        /// the path of the value
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// the name of the property
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// the editor alias for the value
        /// </summary>
        public string EditorAlias { get; set; }

        /// <summary>
        /// the actual value for the item
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// is this a new type (e.g a json string we need to handl
        /// differently
        /// </summary>
        public bool HtmlControl { get; set; }

        /// <summary>
        /// Was this value part of the translation
        /// </summary>
        public bool Translated { get; set; }

        /// <summary>
        ///  add for sort order in the HTML
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// if the value has inner values (like a block list value)
        /// they will be in here
        /// </summary>
        public Dictionary<string, TranslationValue> InnerValues { get; set; }

        /// <summary>
        /// does this item have child values?
        /// </summary>
        /// <returns></returns>
        public bool HasChildValues()
        {
            // Handles the null InnerValues left by the parameterless constructor.
            return InnerValues != null && InnerValues.Any();
        }
    }
}
