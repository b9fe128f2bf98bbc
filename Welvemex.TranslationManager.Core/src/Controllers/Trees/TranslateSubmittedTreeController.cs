/*
 * Shows the Submitted tree in the translation section, passing the set service and the string
 * submitted to the base tree controller. Its root routes to the submitted summary view. Every
 * expansion, of the root or a child, is answered by the inherited GetLanguageTree.
 */
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.ModelBinding;

using Umbraco.Web.Mvc;
using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;

using Umbraco.Web.Models.Trees;

using Welvemex.TranslationManager.Core.Services;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
    [Tree("translation", "submitted",
        TreeGroup = "translationGroup",
        TreeTitle = "Submitted",
        SortOrder = 2)]
    [PluginController("TranslationManager")]
    public class TranslateSubmittedTreeController : TranslateBaseTreeController
    {
        public TranslateSubmittedTreeController(TranslationSetService setService) : base(setService, "submitted") { }

        protected override TreeNode CreateRootNode(FormDataCollection queryStrings)
        {
            var root = base.CreateRootNode(queryStrings);

            root.RoutePath = BuildViewPath("submitted", "summary", "");
            root.Icon = "icon-paper-plane";
            root.HasChildren = true;
            root.Name = Services.TextService.Localize("translate", "submitted");
            return root;
        }

        protected override TreeNodeCollection GetTreeNodes(string id,
            [ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings)
        {
            // The id is passed through unchanged, so the inherited method decides what each level
            // contains.
            return GetLanguageTree(id, queryStrings);
        }


    }
}
