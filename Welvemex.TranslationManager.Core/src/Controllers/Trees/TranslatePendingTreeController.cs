/*
 * Registers the Pending tree, first in the translation group. Its root opens the pending summary
 * view, and its children are one node per culture used by the translation sets, each routed to the
 * pending list view.
 */
using System.Net.Http.Formatting;
using System.Web.Http.ModelBinding;
using Welvemex.TranslationManager.Core.Services;
using Umbraco.Core.Services;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
    [PluginController("TranslationManager")]
	[Tree("translation", "pending", TreeGroup = "translationGroup", TreeTitle = "Pending", SortOrder=1)]
	public class TranslatePendingTreeController : TranslateBaseTreeController
	{
		public TranslatePendingTreeController(TranslationSetService setService)
			: base(setService, "pending")
		{
		}

		protected override TreeNode CreateRootNode(FormDataCollection queryStrings)
		{
			var root = base.CreateRootNode(queryStrings);
			// BuildViewPath with no id gives "translation/pending/summary/", including the
			// trailing slash.
			root.RoutePath = BuildViewPath("pending", "summary");
			root.Icon = "icon-inbox";
			root.HasChildren = true;
			// The root label is localised from the pending key of the translate area.
			root.Name = this.Services.TextService.Localize("translate", "pending");
			return root;
		}

		protected override TreeNodeCollection GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))]FormDataCollection queryStrings)
		{
			return GetLanguageTree(id, queryStrings);
		}
	}
}
