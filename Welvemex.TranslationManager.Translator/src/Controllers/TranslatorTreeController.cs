/*
 * Builds the "Translator" backoffice section tree: a root whose children are the cultures the
 * current user may see. Each culture node opens that language's translator view, and for admins it
 * also offers a "Language Access" menu item. GetVisibleCultures starts from the cultures used by
 * translation sets and narrows them for non-admins using the language-user assignments.
 */
namespace Welvemex.TranslationManager.Translator.Controllers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http.Formatting;

    using Umbraco.Core;
    using Umbraco.Core.Models.Membership;
    using Umbraco.Web.Models.Trees;
    using Umbraco.Web.Mvc;
    using Umbraco.Web.Trees;

    using Welvemex.TranslationManager.Translator.Users;
       
    [PluginController("Translator")]
    [Tree("translator", "translator", TreeTitle = "Translator")]    
    public class TranslatorTreeController : TreeController
    {
        private readonly Core.Services.TranslationSetService _setService;

        public TranslatorTreeController(Core.Services.TranslationSetService setService)
        {
            _setService = setService;
        }

        protected override MenuItemCollection GetMenuForNode(string id, FormDataCollection queryStrings)
        {
            var menu = new MenuItemCollection();

            var user = Security.CurrentUser;

            bool admin = user.Groups.Any(x => x.Alias.InvariantEquals("admin"));

            // "-1" is the tree root. The access item appears only on culture nodes, and only for
            // members of the "admin" group.
            if (id != "-1" & admin)
            {
                menu.Items.Add(new MenuItem("access", "Language Access") { Icon = "lock" });
            }

            return menu;
        }

        protected override TreeNodeCollection GetTreeNodes(string id, FormDataCollection queryStrings)
        {
            var nodes = new TreeNodeCollection();

            var user = Security.CurrentUser;
           
            bool admin = user.Groups.Any(x => x.Alias.InvariantEquals("admin"));
            
            // Only the root yields children. Culture nodes are created without children, so
            // requests for them return an empty collection.
            if (id == "-1")
            {
                var cultures = GetVisibleCultures(user.Id, admin);
                if (cultures.Any())
                {
                    foreach (var culture in cultures.OrderBy(x => x.DisplayName))
                    {
                        // The culture name is both the node id, which is what GetMenuForNode later
                        // receives, and the last route segment. For example, "fr-FR" routes to
                        // translator/translator/lang/fr-FR.
                        var node = this.CreateTreeNode(culture.Name, id, queryStrings, culture.DisplayName,
                                                       "icon-globe-inverted-europe-africa", false,
                                                       "translator/translator/lang/" + culture.Name);

                        nodes.Add(node);
                    }
                }
            }
            return nodes;
        }

        private IEnumerable<Core.Models.CultureInfoView> GetVisibleCultures(int userId, bool admin)
        {
            var cultures = _setService.GetSetCultures();
            if (cultures.Any())
            {
                // Admins skip the filtering and see every set culture.
                var visibleCultures = cultures;
                if (!admin)
                {
                    var users = TranslatorContext.Current.LangUserService.GetAll();
                    var userLangs = users.Where(x => x.UserId == userId).Select(x => x.CultureName);
                    if (userLangs.Any())
                    {
                        // A user with assignments sees exactly the assigned cultures that are also
                        // set cultures.
                        visibleCultures = cultures.Where(x => userLangs.Contains(x.Name));
                    }
                    else
                    {
                        // A user with no assignment sees only cultures nobody is assigned to. With
                        // de and fr assigned to others among de, fr and es, that user sees es
                        // alone.
                        var securedLangs = users.Select(x => x.CultureName).Distinct();
                        visibleCultures = cultures.Where(x => !securedLangs.Contains(x.Name));
                    }
                }
                return visibleCultures;
            }
            // With no set cultures the tree root shows no nodes.
            return new List<Core.Models.CultureInfoView>();
        }
    }
}
