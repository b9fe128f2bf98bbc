/*
 * Shared base for the pending, received and archive trees. Each subclass passes its alias and
 * builds its own root, then hands child nodes to GetLanguageTree, which turns the cultures used by
 * translation sets into a flat list of language nodes routed to that tree's list view.
 */
using System.Linq;
using System.Net.Http.Formatting;
using System.Web.Http.ModelBinding;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
	public abstract class TranslateBaseTreeController : TreeController
	{
		protected readonly TranslationSetService setService;
		protected readonly string treeAlias;

		protected TranslateBaseTreeController(TranslationSetService setService,
            string treeAlias)
		{
			this.setService = setService;
			this.treeAlias = treeAlias;
		}
		
		protected override MenuItemCollection GetMenuForNode(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))]FormDataCollection queryStrings)
		{
			var menu = new MenuItemCollection();

			// Only the root, whose id is "-1", gets a menu, holding just a refresh action; every
			// other node gets an empty menu.
			if (id == "-1")
			{
				// root actions, including refresh
				menu.Items.Add(new RefreshNode(this.Services.TextService, true));
			}

			return menu;
		}

		protected override TreeNodeCollection GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))]FormDataCollection queryStrings)
		{
			return new TreeNodeCollection();
		}

		protected string BuildViewPath(string tree, string file, string id="")
		{
			// For example tree "pending", file "list" and id "fr-FR" give
			// "translation/pending/list/fr-FR".
			return "translation/" + tree + "/" + file + "/" + id;
		}

		protected TreeNodeCollection GetLanguageTree(string id, FormDataCollection queryStrings)
		{
			// The same cultures are listed for any id, since id only sets the parent of the new
			// nodes.
			var setCultures = setService.GetSetCultures();

			if (setCultures.Any())
			{
				TreeNodeCollection collection = new TreeNodeCollection();

				foreach (CultureInfoView language in setCultures.OrderBy(x => x.DisplayName))
				{
					// Each node uses the culture name as its id and has no children, so the tree
					// stops one level below the root.
					TreeNode node = base.CreateTreeNode(language.Name, id, queryStrings, language.DisplayName, "icon-globe-inverted-europe-africa", false, BuildViewPath(treeAlias, "list", language.Name));
					collection.Add(node);
				}

				return collection;
			}
            
			return new TreeNodeCollection();
        }

	}
}
