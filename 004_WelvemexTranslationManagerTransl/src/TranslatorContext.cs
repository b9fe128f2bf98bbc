using Welvemex.TranslationManager.Translator.Users;
using Umbraco.Core;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Translator
{
    /// <summary>
    /// Holds the single LangUserService used by the translator; one shared instance per app domain.
    /// </summary>
    internal class TranslatorContext
    {
        private static TranslatorContext _instance;
        /// <summary>
        /// Lazily builds from the global application context when nothing has been set yet; the
        /// null check is not locked, so two first callers may each build one.
        /// </summary>
        public static TranslatorContext Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TranslatorContext(ApplicationContext.Current.DatabaseContext,
                        ApplicationContext.Current.ProfilingLogger.Logger);
                }
                return _instance;
            }
        }

        public readonly LangUserService LangUserService;

        private TranslatorContext(DatabaseContext dbContext, ILogger logger)
        {
            LangUserService = new LangUserService(dbContext, logger);
        }

        /// <summary>
        /// Replaces any existing instance, so the context passed at startup wins over a lazily
        /// built one.
        /// </summary>
        public static void EnsureContext(DatabaseContext dbContext, ILogger logger)
        {
            _instance = new TranslatorContext(dbContext, logger);
        }
    }
}
