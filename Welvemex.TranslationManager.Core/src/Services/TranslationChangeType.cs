/*
 * Lists the three kinds of translation change: Existing, Create and Force.
 */
using Umbraco.Core;
using Umbraco.Core.Services;

using Welvemex.TranslationManager.Core.Models;

using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Services
{
    public enum TranslationChangeType
    {
        Existing,
        Create,
        Force
    };
}
