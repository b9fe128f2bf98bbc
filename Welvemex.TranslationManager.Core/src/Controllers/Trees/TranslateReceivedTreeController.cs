/*
 * Registers the Received tree, third in the translation group. Its root opens the received summary
 * view, and its children are one node per culture used by the translation sets, each routed to the
 * received list view.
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
	[Tree("translation", "received", TreeGroup = "translationGroup", TreeTitle="Received", SortOrder=3)]
	public class TranslateReceivedTreeController : TranslateBaseTreeController
	{
		public TranslateReceivedTreeController(TranslationSetService setService)
			: base(setService, "received")
		{
		}

		protected override TreeNode CreateRootNode(FormDataCollection queryStrings)
		{
			var root = base.CreateRootNode(queryStrings);
			// BuildViewPath with no id gives "translation/received/summary/", including the
			// trailing slash.
			root.RoutePath = BuildViewPath("received","summary");
			root.Icon = "icon-download-alt";
			root.HasChildren = true;

			// The root label is localised from the received key of the translate area.
			root.Name = this.Services.TextService.Localize("translate", "received");
			return root;
		}
		
		protected override TreeNodeCollection GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))]FormDataCollection queryStrings)
		{
			return GetLanguageTree(id, queryStrings);
		}
	}
}
