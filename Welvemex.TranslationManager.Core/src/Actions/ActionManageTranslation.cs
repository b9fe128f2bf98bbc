/*
 * Defines a backoffice action that can be assigned as a permission in the translation category,
 * using the first character of the manage permission string as its letter.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Services;
using Umbraco.Web.Actions;

namespace Welvemex.TranslationManager.Core.Actions
{
    public class ActionManageTranslation : IAction
    {
        public char Letter => Translate.Permissions.Manage[0];
        public bool ShowInNotifier => false;
        public bool CanBePermissionAssigned => true;

        public string Icon => "icon-globe-alt";
        public string Alias => "manageTranslations";
        public string Category => "translation";
    }
}
