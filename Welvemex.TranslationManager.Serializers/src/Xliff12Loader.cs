/*
 * Generic XML loader bound to the older Xliff12 model, marked obsolete.
 */
using System;

namespace Welvemex.TranslationManager.Serializers
{
    [Obsolete("Use NuXliff Loader for better formatting")]
    public class Xliff12Loader
        : XliffGenericLoader<Welvemex.TranslationManager.Core.Xliff.Models.Xliff12>
    {
    }

    
}
