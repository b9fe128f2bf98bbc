/*
 * Registers the translation items tree in the translation group, guarded by the
 * translate_job_items authorisation alias. Both overrides return null, so this class builds no
 * nodes or menu of its own.
 */
using System.Net.Http.Formatting;
using System.Web.Http.ModelBinding;
using Umbraco.Web.Mvc;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
    [PluginController("TranslationManager")]
	[UmbracoTreeAuthorize("translate_job_items")]
	[Tree("translation", "items", TreeGroup = "translationGroup")]
	public class TranslateItemsTreeController : TreeController
	{
		/// <summary>
		/// Returns null rather than an empty collection.
		/// </summary>
		protected override Umbraco.Web.Models.Trees.MenuItemCollection GetMenuForNode(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))]FormDataCollection queryStrings)
		{
			return null;
		}

		protected override Umbraco.Web.Models.Trees.TreeNodeCollection GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))]FormDataCollection queryStrings)
		{
			return null;
		}
	}
}
