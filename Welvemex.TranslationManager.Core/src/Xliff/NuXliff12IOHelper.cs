/*
 * Uses the generic XmlSerializer-based XLIFF 1.2 loader for the Xliff12Document model, with no
 * members of its own.
 */
using Welvemex.XliffLib.Xliff12.NuModels;
using System.Xml.Serialization;
using Umbraco.Core.IO;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core.Xliff
{
    public class NuXliff12IOHelper : Xliff12GenericLoader<Xliff12Document>
    {
    }
}
