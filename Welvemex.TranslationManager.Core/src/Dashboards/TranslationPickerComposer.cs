using System.Linq;

using Umbraco.Core.Composing;
using Umbraco.Core.Services;
using Umbraco.Web;
using Umbraco.Web.Editors;

namespace Welvemex.TranslationManager.Core.Dashboards
{
    /// <summary>
    /// Composed only once Umbraco is fully running, so the handler is never attached during install
    /// or upgrade.
    /// </summary>
    [RuntimeLevel(MinLevel = Umbraco.Core.RuntimeLevel.Run)]
    public class TranslationPickerComposer : ComponentComposer<TranslationPickerComponent>
    {
    }
    
    /// <summary>
    /// Hides the translation picker dashboard from users who lack the Send permission.
    /// </summary>
    public class TranslationPickerComponent : IComponent
    {
        private readonly IUserService _userService;

        public TranslationPickerComponent(IUserService userService)
        {
            _userService = userService;
        }

        /// <summary>
        /// The event is static, so Terminate must detach the same handler, or it would keep firing
        /// after the component is gone.
        /// </summary>
        public void Initialize()
        {
            EditorModelEventManager.SendingDashboardSlimModel += SendingDashboardSlimModel;

        }

        public void Terminate()
        {
            EditorModelEventManager.SendingDashboardSlimModel -= SendingDashboardSlimModel;
        }


        private void SendingDashboardSlimModel(System.Web.Http.Filters.HttpActionExecutedContext sender, EditorModelEventArgs<System.Collections.Generic.IEnumerable<Umbraco.Web.Models.ContentEditing.Tab<Umbraco.Core.Dashboards.IDashboardSlim>>> e)
        {
            // so we do a generic try/catch here in case.
            try
            {
                // This alias must match TranslationPickerDashboard.Alias, or the permission filter
                // never applies.
                if (e.Model.Any(x => x.Alias == "translationPicker"))
                {
                    // tab is on the page, now check for permissions

                    // a node id of -1 is the root of the content tree. This is supposed to
                    // be used when you don't have a contentnode, since everyone will have -1

                    // so the 'send' permission should only be given to admins, and remove the
                    // 'content root' permission
                    var perms = _userService.GetPermissions(e.UmbracoContext.Security.CurrentUser, -1);
                    // Only the permissions on the root node (-1) are checked. Send granted on a
                    // lower node does not show the dashboard.
                    if (!perms.Any(x => x.AssignedPermissions.Contains(Translate.Permissions.Send)))
                    {
                        // Where is deferred, so the filter runs when the model is serialised,
                        // after this handler has returned.
                        e.Model = e.Model.Where(x => x.Alias != "translationPicker");
                    }
                }
            }
            catch
            {
                // catch all, so a failure here doesn't stop the dashboards loading.
            }
        }

        
    }
}
