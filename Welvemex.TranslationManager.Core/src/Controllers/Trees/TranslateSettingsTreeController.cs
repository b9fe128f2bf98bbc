/*
 * Builds the TranslationManager tree under the settings section. The root (id -1) lists two fixed
 * folders: 100 for translation sets and 200 for connectors. Expanding 100 lists every set from the
 * set service, and expanding 200 lists every registered provider, both as leaf nodes routed to
 * their edit views. Any other id, such as a set id or a provider key, gets no children and a
 * delete item in its menu. Every route is built under settings/tmSettings.
 */
using System.Linq;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.ModelBinding;

using Umbraco.Web.Actions;
using Umbraco.Web.Models.ContentEditing;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;

using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.Providers;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
    [Tree("settings", "tmSettings",
        TreeGroup = "translationGroup",
        TreeTitle = "TranslationManager",
        SortOrder = 40)]
    [PluginController("TranslationManager")]
    public class TranslateSettingsTreeController : TreeController
    {
        private readonly TranslationSetService setService;
        private readonly TranslationProviderCollection providers;

        public TranslateSettingsTreeController(TranslationSetService setService,
            TranslationProviderCollection providers)
        {
            this.setService = setService;
            this.providers = providers;
        }

        protected override TreeNode CreateRootNode(FormDataCollection queryStrings)
        {
            // The root routes to the settings view with an empty id, giving
            // settings/tmSettings/settings/. It is flagged as having children so the two folders
            // load when it is expanded.
            var root = base.CreateRootNode(queryStrings);

            root.RoutePath = GetViewPath("settings", "");
            root.Icon = "icon-globe-inverted-europe-africa";
            root.HasChildren = true;
            root.Name = Services.TextService.Localize("translate", "product");
            return root;
        }

        protected override MenuItemCollection GetMenuForNode(string id,
            [ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings)
        {
            var menu = new MenuItemCollection();

            switch (id)
            {
                // Only the sets folder offers create, which opens the set editor route in a dialog
                // without a set id.
                case "100":
                    {
                        var item = new MenuItem("create", Services.TextService);
                        item.Icon = "add";
                        item.OpensDialog = true;
                        item.NavigateToRoute("/settings/tmSettings/setEdit");
                        menu.Items.Add(item);
                    }
                    break;
                case "-1":
                    // "SETTINGS"
                    break;
                case "200":
                    // "Providers list"
                    break;
                // Every id not matched above, which includes set ids and provider keys, gets a
                // delete item with a separator before it.
                default:
                    // "SUB TREE ITEM"
                    menu.Items.Add<ActionDelete>(Services.TextService.Localize("actions/delete"),
                        hasSeparator: true);
                    break;
            }

            // refresh
            menu.Items.Add(new RefreshNode(Services.TextService, true));
            // Refresh is appended for every id, so the menus for the root and the connectors
            // folder hold only refresh.
            return menu;
        }

        protected override TreeNodeCollection GetTreeNodes(string id,
            [ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings)
        {
            var nodes = new TreeNodeCollection();
            switch (id)
            {
                // Both folders are flagged as having children, so expanding them calls back here
                // with id 100 or 200.
                case "-1":
                    // "Main tree menu"
                    nodes.Add(CreateTreeNode("100", id, queryStrings, "Sets", "icon-molecular-network", true, GetViewPath("sets", "")));
                    nodes.Add(CreateTreeNode("200", id, queryStrings, "Connectors", "icon-wall-plug", true, GetViewPath("providers", "")));
                    break;
                case "100":
                    // "Sets"
                    return GetSetTree(id, queryStrings);
                case "200":
                    // "Providers"
                    return GetProviderTree(id, queryStrings);
                // Leaf ids get an empty collection, since set and provider nodes are created
                // without children.
                default:
                    // "Node"
                    break;
            }

            return nodes;
        }

        private TreeNodeCollection GetSetTree(string id, FormDataCollection queryStrings)
        {
            var nodes = new TreeNodeCollection();

            // Each set becomes a leaf keyed by its numeric id; for set 7 the route is
            // settings/tmSettings/setEdit/7.
            nodes.AddRange(setService.GetAll().Select(x =>
                CreateTreeNode(x.Id.ToString(), id, queryStrings, x.Name, "icon-molecular", false, "settings/tmSettings/setEdit/" + x.Id.ToString())
            ));

            return nodes;
        }

        private TreeNodeCollection GetProviderTree(string id, FormDataCollection queryStrings)
        {
            var nodes = new TreeNodeCollection();

            if (providers.Any())
            {
                foreach (var provider in providers)
                {
                    // Provider nodes are keyed by their Guid, and the active icon is used only
                    // when Active() returns true, so the icon reflects that state each time the
                    // tree loads.
                    nodes.Add(CreateTreeNode(provider.Key.ToString(), id, queryStrings,
                        provider.Name,
                        provider.Active() ? "icon-circle-dotted-active" : "icon-circle-dotted",
                        false,
                        "settings/tmSettings/providerEdit/" + provider.Key.ToString()));
                }
            }

            return nodes;
        }

        /// <summary>
        /// Joins the section path, view and id with slashes; an empty id leaves a trailing slash,
        /// so sets gives settings/tmSettings/sets/.
        /// </summary>
        private string GetViewPath(string view, string id)
        {
            return "settings/tmSettings/" + view + "/" + id;
        }
    }
}
