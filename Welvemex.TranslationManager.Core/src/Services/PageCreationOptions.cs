/*
 * Holds the inputs for one translation page creation in a single settable object: the master and
 * target content, the translation set and its site, a list of property names with a flag about
 * them, and node options.
 */
using System.Collections.Generic;

using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;
using Umbraco.Core.Models.Entities;

using System.Web;

namespace Welvemex.TranslationManager.Core.Services
{
    // options for creating translation pages
    // used internally. 
    class PageCreationOptions
    {
        public bool OnlyDirty { get; set; }
        public IContent Master { get; set; }
        public IContent Target { get; set; }
        public TranslationSet Set { get; set; }
        public TranslationSetSite Site { get; set; }
        /// <summary>
        /// Aliases are kept as plain strings; nothing here checks them against the content.
        /// </summary>
        public List<string> Properties { get; set; }
        public bool RegExProperties { get; set; }
        public NodeCreationOptions NodeOptions { get; set; }
    }
}
