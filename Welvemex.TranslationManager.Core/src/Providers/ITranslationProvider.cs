/*
 * Contract for a translation provider, giving its identity through Name, Alias and Key, its views,
 * a Reload hook, availability checks and asynchronous job calls. Submit, Check, Cancel and Remove
 * each take a job and return an Umbraco Attempt wrapping the resulting job, so callers must test
 * for success before using the result.
 */
using Welvemex.TranslationManager.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core.Providers
{
    public interface ITranslationProvider
    {
        string Name { get; }
        string Alias { get; }
        System.Guid Key { get; }

        TranslationProviderViews Views { get; }

        void Reload();

        bool Active();
        bool CanTranslate(TranslationJob job);
        IEnumerable<string> GetTargetLanguages(string sourceLanguage);

        Task<Attempt<TranslationJob>> Submit(TranslationJob job);
        Task<Attempt<TranslationJob>> Check(TranslationJob job);
        Task<Attempt<TranslationJob>> Cancel(TranslationJob job);
        Task<Attempt<TranslationJob>> Remove(TranslationJob job);

    }
}
