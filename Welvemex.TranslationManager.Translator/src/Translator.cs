/*
 * Holds the fixed names, alias and key that the section, the provider and the startup code read
 * from one place.
 */
using System;

namespace Welvemex.TranslationManager.Translator
{
    internal class Translator
    {
        internal const string ProductName = "Translator";
        internal const string alias = "translator";
        internal const string ProviderName = "Translator Dashboard";

        internal static Guid ProviderKey = Guid.Parse("{C2E08D64-7BAC-4294-B071-924B4EA3A77B}");

    }
}
