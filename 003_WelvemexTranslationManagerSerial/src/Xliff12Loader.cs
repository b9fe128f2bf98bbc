using Welvemex.XliffLib.Xliff12.Models;
using System;

namespace Welvemex.TranslationManager.Serializers
{
    /// <summary>
    /// Kept only for compatibility; it binds the same generic loader to the older Xliff12 model
    /// types.
    /// </summary>
    [Obsolete("Use NuXliff Loader for better formatting")]
    public class Xliff12Loader
        : XliffGenericLoader<Welvemex.XliffLib.Xliff12.Models.Xliff12>
    {
    }

    
}
