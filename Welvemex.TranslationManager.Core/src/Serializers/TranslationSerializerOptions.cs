using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Serializers
{
    /// <summary>
    /// Options that control how translation extracts are written.
    /// </summary>
    public class TranslationSerializerOptions
    {
        public bool CopyFromSource { get; set; }

        public bool SplitHtml { get; set; }

        public bool IncludeTarget { get; set; }

        public bool IncludeBlankTarget { get; set; }

        public bool RemoveBlanks { get; set; }

        /// <summary>
        ///  do the source and target language match when writing an extract
        /// </summary>
        public bool LanguagesMustMatch { get; set; } = true;

        /// <summary>
        /// Extra inline codes, keyed by name, on top of the standard ones.
        /// </summary>
        public IDictionary<string, InlineCode> AddtionalInlineCodes { get; set; } = new Dictionary<string, InlineCode>();
    }

    /// <summary>
    /// Describes how one inline markup code is presented to the translation tool.
    /// </summary>
    public class InlineCode
    {
        /// <summary>
        /// is it a placeholder or a paired code that we send twice ( like <x></x> )
        /// </summary>
        public InlineCodeTypes CodeType { get; set; }

        /// <summary>
        /// a sub code to allow us to further catagorise the code, this is specific to the CAT tool
        /// we may need to transform it internally later. 
        /// </summary>
        public string SubType { get; set; }

        /// <summary>
        /// the display text for the code (used in tools like sdltrados) 
        /// </summary>
        public string DisplayText { get; set; }
    }
}
