/*
 * Defines a translation action that can be assigned as a permission, using the first character of
 * the send permission string as its letter and never notifying.
 */
using Umbraco.Core.Composing;
using Umbraco.Core.Services;
using Umbraco.Web.Actions;

namespace Welvemex.TranslationManager.Core.Actions
{
    public class ActionTranslate : IAction
    {
        public char Letter => Translate.Permissions.Send[0];
        public bool ShowInNotifier => false;
        public bool CanBePermissionAssigned => true;

        public string Icon => "icon-globe";
        public string Alias => "translate";
        public string Category => "translation";
    }
}
