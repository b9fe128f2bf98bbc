/*
 * Reads and writes Xliff12Document files through the generic XmlSerializer-based loader.
 */
using Welvemex.XliffLib.Xliff12.NuModels;

namespace Welvemex.TranslationManager.Serializers
{
    public class NuXliff12Loader
        : XliffGenericLoader<Xliff12Document>
    {
    }
}
