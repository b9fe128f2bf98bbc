using Welvemex.TranslationManager.Translator.Users;

namespace Welvemex.TranslationManager.Translator
{
    /// <summary>
    /// Holds the single LangUserService used by the translator; one shared instance per app domain.
    /// </summary>
    internal class TranslatorContext
    {
        private static TranslatorContext _instance;
        /// <summary>
        /// Lazily takes the service from the container when nothing has been set yet; the null
        /// check is not locked, so two first callers may each build one.
        /// </summary>
        public static TranslatorContext Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TranslatorContext(Umbraco.Core.Composing.Current.Factory.GetInstance<LangUserService>());
                }
                return _instance;
            }
        }

        public readonly LangUserService LangUserService;

        private TranslatorContext(LangUserService langUserService)
        {
            LangUserService = langUserService;
        }

        /// <summary>
        /// Replaces any existing instance, so the context passed at startup wins over a lazily
        /// built one.
        /// </summary>
        public static void EnsureContext(LangUserService langUserService)
        {
            _instance = new TranslatorContext(langUserService);
        }
    }
}
