/*
 * Gives Umbraco's Configs collection a Translate() shortcut that fetches the registered
 * TranslationManagerConfig instance.
 */
using Welvemex.TranslationManager.Core.Configuration;

using Umbraco.Core.Configuration;

namespace Welvemex.TranslationManager.Core
{
    public static class ConfigExtension
    {
        public static TranslationManagerConfig Translate(this Configs configs)
        {
            return configs.GetConfig<TranslationManagerConfig>();
        }
    }
}
