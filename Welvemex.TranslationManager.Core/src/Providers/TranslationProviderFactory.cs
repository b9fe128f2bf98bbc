/*
 * Looks up a registered translation provider by its key in
 * TranslationManagerContext.Current.Providers, and returns null when no entry has that key.
 */
using System;
using System.Linq;

namespace Welvemex.TranslationManager.Core.Providers
{
    public class TranslationProviderFactory
    {
        public static ITranslationProvider GetProvider(Guid Key)
        {
            if (TranslationManagerContext.Current.Providers.Any(x => x.Key == Key))
            {
                return TranslationManagerContext.Current.Providers.SingleOrDefault(x => x.Key == Key).Value;
            }

            return null;
        }
    }
}
