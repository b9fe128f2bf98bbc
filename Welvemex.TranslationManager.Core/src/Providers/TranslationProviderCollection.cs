using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Composing;

namespace Welvemex.TranslationManager.Core.Providers
{
    /// <summary>
    /// The translation providers found in the loaded assemblies.
    /// </summary>
    public class TranslationProviderCollection : BuilderCollectionBase<ITranslationProvider>
    {
        public TranslationProviderCollection(IEnumerable<ITranslationProvider> items)
            : base(items)
        {
        }

        /// <summary>
        /// Returns null when no provider has this key.
        /// </summary>
        public ITranslationProvider GetProvider(Guid key)
            => this.FirstOrDefault(x => x.Key == key);
    }
}
