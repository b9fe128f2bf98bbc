/*
 * Uses the generic XmlSerializer-based XLIFF 1.2 loader for the Xliff12 model, with no members of
 * its own.
 */
using Welvemex.TranslationManager.Core.Xliff.Models;
using System.Xml.Serialization;
using Umbraco.Core.IO;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core.Xliff
{
    public class Xliff12IOHelper : Xliff12GenericLoader<Models.Xliff12>
    {
    }
}
