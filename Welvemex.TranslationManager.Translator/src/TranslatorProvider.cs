/*
 * Implements the translation provider contract with no outside service behind it. The provider is
 * always active and accepts every job. Submitting a job only marks it as submitted, and cancel and
 * remove succeed without changing it. Every async method wraps a result that is already finished,
 * so no call waits on real work.
 */
using Welvemex.TranslationManager.Core;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Web;

namespace Welvemex.TranslationManager.Translator
{
    public class TranslatorProvider : ITranslationProvider
    {
        public TranslatorProvider(ILogger logger)
        {

        }

        public string Name { get { return Translator.ProviderName; } } 

        public string Alias { get { return Translator.alias; } }

        public Guid Key
        {
            get
            {
                return Translator.ProviderKey;
            }
        }

        public TranslationProviderViews Views
        {
            get
            {
                // UriUtility turns both app-relative plugin paths into absolute ones, and a new
                // views object is built on every read.
                return new TranslationProviderViews
                {
                    Config = UriUtility.ToAbsolute("/app_plugins/translator/provider/config.html"),
					Submitted = UriUtility.ToAbsolute("/app_plugins/translator/provider/submitted.html"),
                };
            }
        }

        public void Reload()
        {
        }

        public bool Active()
        {
            return true;
        }

        public async Task<Attempt<TranslationJob>> Cancel(TranslationJob job)
        {
            return await Task.FromResult(Attempt.Succeed(job));
        }

        public bool CanTranslate(TranslationJob job)
        {
            return true;
        }

        public async Task<Attempt<TranslationJob>> Check(TranslationJob job)
        {
            // Check always returns a failed attempt with the message "no changes", so a caller
            // polling this provider never gets an updated job back.
            return await Task.FromResult(Attempt<TranslationJob>.Fail(new Exception("no changes")));
        }

        public IEnumerable<string> GetTargetLanguages(string sourceLanguage)
        {
            // No target languages are offered for any source language.
            return new List<string>();
        }

        public async Task<Attempt<TranslationJob>> Remove(TranslationJob job)
        {
            return await Task.FromResult(Attempt.Succeed(job));
        }

        public async Task<Attempt<TranslationJob>> Submit(TranslationJob job)
        {
            // Only the status changes; the same job object goes back inside a successful attempt.
            job.Status = JobStatus.Submitted;
            return await Task.FromResult(Attempt.Succeed(job));
        }
    }
}
