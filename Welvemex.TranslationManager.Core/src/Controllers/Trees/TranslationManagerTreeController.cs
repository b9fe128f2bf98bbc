/*
 * Builds the tree for the translationManager section under the alias tm. The root holds four
 * status folders: -101 pending, -102 submitted, -103 received and -104 archive. Their labels come
 * from the text service keys "translate/…". Each folder expands through BuildLanguageTree into one
 * node per culture used by translation sets, sorted by display name, and the folder's status is
 * passed on as the view. Routes take the form "translationManager/tm/{view}/{id}". Only ids
 * starting with "-" get a refresh menu.
 */
using System.Linq;

using System.Net.Http.Formatting;
using System.Web.Http;

using umbraco.BusinessLogic.Actions;

using Umbraco.Core;
using Umbraco.Web.Models.ContentEditing;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;

using Umbraco.Web.Trees;
using Umbraco.Web.WebApi.Filters;
using Umbraco.Core.Services;

using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Controllers.Trees
{
    [PluginController("TranslationManager")]
    [Tree("translationManager", "tm")]
    public class TranslationManagerTreeController : TreeController
    {
        protected override MenuItemCollection GetMenuForNode(string id, FormDataCollection queryStrings)
        {
            var menu = new MenuItemCollection();

            // The root and the four folders all have ids starting with "-", so they get refresh;
            // culture nodes, whose ids are safe aliases of display names, normally get an empty
            // menu.
            if (id.StartsWith("-"))
            {
                menu.Items.Add<RefreshNode, ActionRefresh>(Services.TextService.Localize("actions/" + ActionRefresh.Instance.Alias), true);
            }

            return menu;
        }

        protected override TreeNodeCollection GetTreeNodes(string id, FormDataCollection queryStrings)
        {
            if (id == "-1")
            {
                return GetRootTreeNodes(id, queryStrings);
            }

            // Any id not listed here, such as a culture node, returns an empty collection, so
            // culture nodes never expand further.
            switch(id)
            {
                case "-1":
                    return GetRootTreeNodes(id, queryStrings);
                case "-101":
                    return BuildLanguageTree("pending", id, queryStrings);
                case "-102":
                    return BuildLanguageTree("submitted", id, queryStrings);
                case "-103":
                    return BuildLanguageTree("received", id, queryStrings);
                case "-104":
                    return BuildLanguageTree("archive", id, queryStrings);


            }

            return new TreeNodeCollection();
        }

        private TreeNodeCollection BuildLanguageTree(string alias, string id, FormDataCollection queryStrings)
        {
            var mgr = TranslationManagerContext.Current;

            // The same culture list is shown under every status folder; the alias only changes the
            // route.
            var setcultures = mgr.SetService.GetSetCultures();

            if (setcultures.Any())
            {
                var n = new TreeNodeCollection();

                foreach (var culture in setcultures.OrderBy( x => x.DisplayName))
                {
                    // The node id comes from the display name, while the route uses the culture's
                    // Name. For example, a culture named fr-FR under -101 routes to
                    // "translationManager/tm/pending/fr-FR". Two cultures sharing a display name
                    // would get the same node id.
                    var node = CreateTreeNode(culture.DisplayName.ToSafeAlias(), id, queryStrings, culture.DisplayName,
                    "icon-globe-inverted-europe-africa", false, BuildViewPath(alias, culture.Name));

                    n.Add(node);
                }

                return n;
            }

            return new TreeNodeCollection();

        }

        private TreeNodeCollection GetRootTreeNodes(string id, FormDataCollection queryStrings)
        {
            var n = new TreeNodeCollection();

            // The folders route to "{status}_root" views, while their children route to the plain
            // status view.
            n.Add(CreateTreeNode("-101", id, queryStrings, Services.TextService.Localize("translate/pending"),
                        "icon-inbox",
                        true, BuildViewPath("pending_root", "-101")));

            n.Add(CreateTreeNode("-102", id, queryStrings, Services.TextService.Localize("translate/submitted"),
                        "icon-paper-plane",
                        true, BuildViewPath("submitted_root", "-102")));

            n.Add(CreateTreeNode("-103", id, queryStrings, Services.TextService.Localize("translate/received"),
                        "icon-download-alt",
                        true, BuildViewPath("received_root", "-103")));

            n.Add(CreateTreeNode("-104", id, queryStrings, Services.TextService.Localize("translate/archive"),
                        "icon-files",
                        true, BuildViewPath("archive_root", "-104")));

            return n;
        }

        private string BuildViewPath(string view, string id)
        {
			return "translationManager/tm/" + view + "/" + id;
		}
    }
}
