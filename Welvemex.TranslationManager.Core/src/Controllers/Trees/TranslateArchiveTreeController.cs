/*
 * Registers the Archived tree, fourth in the translation group. Its root opens the archive summary
 * view, and its children are one node per culture used by the translation sets.
 */
using System.Net.Http.Formatting;
using System.Web.Http.ModelBinding;
using Welvemex.TranslationManager.Core.Services;
using Umbraco.Core.Services;
using Umbraco.Web.Models.ContentEditing;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
    [PluginController("TranslationManager")]
	[Tree("translation", "archive", TreeGroup = "translationGroup", TreeTitle ="Archived", SortOrder = 4)]
	public class TranslateArchiveTreeController : TranslateBaseTreeController
	{
		public TranslateArchiveTreeController(TranslationSetService setService)
			: base(setService, "archive")
		{
		}

		protected override TreeNode CreateRootNode(FormDataCollection queryStrings)
		{
			var root = base.CreateRootNode(queryStrings);
			// BuildViewPath with no id yields "translation/archive/summary/", keeping the trailing
			// slash.
			root.RoutePath = BuildViewPath("archive","summary");
			root.Icon = "icon-files";
			root.HasChildren = true;

			// The root label is localised from the archive key of the translate area.
			root.Name = this.Services.TextService.Localize("translate", "archive");
			return root;
		}

		protected override TreeNodeCollection GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))]FormDataCollection queryStrings)
		{
			// Children come from the shared language list, routed to this tree's list view through
			// the "archive" alias passed to the base.
			return GetLanguageTree(id, queryStrings);
		}
	}
}
