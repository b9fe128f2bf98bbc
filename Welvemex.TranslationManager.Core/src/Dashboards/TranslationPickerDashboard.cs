using System;

using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Dashboards;
using Umbraco.Web;
using Umbraco.Web.Editors;

namespace Welvemex.TranslationManager.Core.Dashboards
{
    // moved to code instead of using package.manifest as clean install seems to cause 
    // the section not to appear until umb is reloaded  after the thank you page.
    public class TranslationPickerDashboard : IDashboard
    {
        /// <summary>
        /// Shown only in the content section. AccessRules is empty, so who sees it is decided by
        /// TranslationPickerComponent.
        /// </summary>
        public string[] Sections
        {
            get
            {
                return new string[]
                {
                    Umbraco.Core.Constants.Applications.Content
                };
            }
        }

        /// <summary>
        /// Must match the alias TranslationPickerComponent filters on.
        /// </summary>
        public string Alias => "translationPicker";

        public string View => UriUtility.ToAbsolute("/App_plugins/TranslationManager/picker/dashboard.html");

        public IAccessRule[] AccessRules => Array.Empty<IAccessRule>();
    }
}
