/*
 * Gathers translation providers during composition and builds the TranslationProviderCollection,
 * which looks a provider up by its key.
 */
using Umbraco.Core.Composing;

namespace Welvemex.TranslationManager.Core.Providers
{
    /// <summary>
    /// Lets providers be registered during composition.
    /// </summary>
    public class TranslationProviderCollectionBuilder
        : LazyCollectionBuilderBase<TranslationProviderCollectionBuilder, TranslationProviderCollection, ITranslationProvider>
    {
        /// <summary>
        /// The base class returns This from its chained registration calls, so those calls keep
        /// this builder's own type.
        /// </summary>
        protected override TranslationProviderCollectionBuilder This => this;
    }
}
