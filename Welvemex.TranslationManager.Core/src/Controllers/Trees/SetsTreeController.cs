/*
 * Builds the back-office tree shown under the settings section for translation settings. The root
 * routes to a translate view and expands into three fixed folders: -101 for translation sets, -102
 * for providers and -103 for dictionary items. The sets folder lists one node per set from the set
 * service, and the providers folder lists one node per provider in the current manager context.
 * Node menus offer create on the sets folder, delete on numeric ids, and refresh everywhere. Every
 * route is built by GetViewPath as "settings/sets/{view}/{id}".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Formatting;
using System.Web.Http;

using Umbraco.Core;
using Umbraco.Core.Services;
using Umbraco.Web.Models.ContentEditing;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;

using umbraco.BusinessLogic.Actions;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
    [PluginController("TranslationManager")]
    [Umbraco.Web.Trees.Tree("settings", "sets", "Translation Settings", "icon-globe", "icon-globe", true, 10)]
    [UmbracoApplicationAuthorize("settings")]
    public class SetsTreeController: TreeController
    {
        private const string treeName = "settings";
        private const string appPath = "sets";

        protected override TreeNode CreateRootNode(FormDataCollection queryStrings)
        {
            var root = base.CreateRootNode(queryStrings);

            // treeName is "settings", so the root's route becomes
            // "settings/sets/settings/translate".
            root.RoutePath = GetViewPath(treeName, "translate");
            root.Id = "-1";
            root.Icon = "icon-globe";

            return root;
        }

        protected override MenuItemCollection GetMenuForNode(string id, FormDataCollection queryStrings)
        {
            var menu = new MenuItemCollection();

            // The root (-1) skips this block, so its menu holds only the refresh item added below.
            if (id != "-1")
            {
                int nodeId;

                if ( id == "-101")
                {
                    var addSet = new MenuItem("create", "Create a set")
                    {
                        Icon = "molecular"
                    };

                    // Creating a set opens the setEdit view with id -1, not an existing set's id.
                    addSet.NavigateToRoute("settings/sets/setEdit/-1");
                    menu.Items.Add(addSet);

                }
                else if (id != "-102" && id != "-103")
                {

                    // The fixed folders -102 and -103 are excluded above, so delete only appears
                    // on set nodes whose ids parse as integers; ids that don't parse get no delete
                    // item.
                    if (Int32.TryParse(id, out nodeId))
                    {
                        menu.Items.Add<ActionDelete>(Services.TextService.Localize("actions/" + ActionDelete.Instance.Alias), true);
                    }
                }
            }

            // Added to every node, including the root and the fixed folders.
            menu.Items.Add<RefreshNode, ActionRefresh>(Services.TextService.Localize("actions/" + ActionRefresh.Instance.Alias), true);

            return menu;
        }

        protected override TreeNodeCollection GetTreeNodes(string id, FormDataCollection queryStrings)
		{
			if (id == "-1" )
			{
				var nodes=  new TreeNodeCollection();

                // The hasChildren flag is true for sets and providers, so they can expand;
                // dictionary items (-103) cannot.
                nodes.Add(CreateTreeNode("-101", id, queryStrings, "Translation Sets", "icon-molecular-network", true, GetViewPath(appPath, "-101")));
                nodes.Add(CreateTreeNode("-102", id, queryStrings, "Providers", "icon-nodes", true, GetViewPath("providers", "-102")));

				nodes.Add(CreateTreeNode("-103", id, queryStrings, "Dictionary Items", "icon-book-alt", false, GetViewPath("dictionary", "-103")));
				return nodes;
			}

			if (id == "-101")
			{
				// create a node for each translation set.

				var mgr = TranslationManagerContext.Current;
				var sets = mgr.SetService.GetAll();

				// With no sets, this falls through to the empty collection returned at the end.
				if (sets.Any())
				{
					var n = new TreeNodeCollection();

					foreach(var set in sets)
					{
                        var node = CreateTreeNode(set.Id.ToString(), id, queryStrings, set.Name, "icon-molecular", false, GetViewPath("setedit", set.Id.ToString()));
						n.Add(node);
					}

					return n;
				}
			}
			else if ( id == "-102")
			{
				// create a node for each translation provider.

				var providers = TranslationManagerContext.Current.Providers;

				if (providers.Any())
				{
					var n = new TreeNodeCollection();

					foreach (var p in providers)
					{
						// Provider nodes use the provider key as their id and route, and the icon
						// shows whether the provider reports itself active.
						n.Add(CreateTreeNode(p.Key.ToString(), id, queryStrings, p.Value.Name, 
							p.Value.Active() ? "icon-circle-dotted-active" : "icon-circle-dotted",  
							false, GetViewPath("provider", p.Key.ToString())));
					}

					return n;
				}

			}

            return new TreeNodeCollection();
		}

		private string GetViewPath(string view, string id)
		{
			return "settings/sets/" + view + "/" + id;
        }
    }
}
