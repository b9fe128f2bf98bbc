// Stand-in for the Umbraco 8 host's trees (Umbraco.Web.Trees, Umbraco.Web.Models.Trees): the tree
// controller base that answers GetNodes and GetMenu as the back office calls them, tree nodes,
// menus and the collection of trees found by their Tree attribute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Umbraco.Core.Composing;
using Umbraco.Core.Services;
using Umbraco.Web.Models.Trees;
using Umbraco.Web.Mvc;
using Umbraco.Web.WebApi;
using Umbraco.Web.WebApi.Filters;

namespace Umbraco.Web.Models.Trees
{
    public class TreeNode
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool HasChildren { get; set; }
        public string RoutePath { get; set; }
        public Dictionary<string, object> AdditionalData { get; } = new Dictionary<string, object>();
    }

    public class TreeNodeCollection : List<TreeNode> { }

    public class MenuItem
    {
        public MenuItem() { }

        public MenuItem(string alias, string name)
        {
            Alias = alias;
            Name = name;
        }

        public MenuItem(string alias, ILocalizedTextService textService)
            : this(alias, textService.Localize("actions/" + alias)) { }

        public string Alias { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool SeparatorBefore { get; set; }
        public bool OpensDialog { get; set; }
        public Dictionary<string, object> AdditionalData { get; } = new Dictionary<string, object>();

        public void NavigateToRoute(string route) => AdditionalData["actionRoute"] = route;
    }

    public class RefreshNode : MenuItem
    {
        public RefreshNode(ILocalizedTextService textService, bool separatorBefore = false)
            : base("refreshNode", textService.Localize("actions/refreshNode"))
        {
            Icon = "refresh";
            SeparatorBefore = separatorBefore;
        }
    }

    public class MenuItemList : List<MenuItem>
    {
        /// <summary>Adds the menu item of an action, named by the text given.</summary>
        public MenuItem Add<TAction>(string name, bool hasSeparator = false, bool opensDialog = false)
            where TAction : Actions.IAction, new()
        {
            var action = new TAction();
            var item = new MenuItem(action.Alias, name) { Icon = action.Icon, SeparatorBefore = hasSeparator, OpensDialog = opensDialog };
            Add(item);
            return item;
        }
    }

    public class MenuItemCollection
    {
        public MenuItemList Items { get; } = new MenuItemList();
    }
}

namespace Umbraco.Web.Trees
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TreeAttribute : Attribute
    {
        public TreeAttribute(string applicationAlias, string treeAlias)
        {
            ApplicationAlias = applicationAlias;
            TreeAlias = treeAlias;
        }

        public string ApplicationAlias { get; }
        public string TreeAlias { get; }
        public string TreeTitle { get; set; }
        public string TreeGroup { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>A tree the host knows: its section, alias and controller.</summary>
    public class Tree
    {
        /// <summary>
        /// Only the section, alias and title are copied from the attribute, and TreeGroup and
        /// SortOrder are dropped, while Umbraco's Tree keeps a tree's group and sort order.
        /// </summary>
        public Tree(TreeAttribute attribute, Type controllerType)
        {
            ApplicationAlias = attribute.ApplicationAlias;
            TreeAlias = attribute.TreeAlias;
            TreeTitle = attribute.TreeTitle;
            ControllerType = controllerType;
        }

        public string ApplicationAlias { get; }
        public string TreeAlias { get; }
        public string TreeTitle { get; }
        public Type ControllerType { get; }
    }

    public class TreeCollection : BuilderCollectionBase<Tree>
    {
        public TreeCollection(IEnumerable<Tree> items) : base(items) { }

        public static TreeCollection FromTypes(IEnumerable<Type> controllerTypes)
            => new TreeCollection(controllerTypes
                .Select(t => new { t, a = t.GetCustomAttribute<TreeAttribute>(false) })
                .Where(x => x.a != null)
                .Select(x => new Tree(x.a, x.t)));
    }

    /// <summary>Answers the back office's GetNodes and GetMenu calls for one tree.</summary>
    [WebApi.Filters.UmbracoBackOfficeAuthorize]
    public abstract class TreeController : UmbracoApiController
    {
        private TreeAttribute Attribute => GetType().GetCustomAttribute<TreeAttribute>(false);

        public string TreeAlias => Attribute?.TreeAlias;

        protected abstract TreeNodeCollection GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings);

        protected abstract MenuItemCollection GetMenuForNode(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings);

        protected virtual TreeNode CreateRootNode(FormDataCollection queryStrings)
        {
            return new TreeNode
            {
                Id = "-1",
                ParentId = "-1",
                Name = Attribute?.TreeTitle ?? TreeAlias,
                HasChildren = true,
                RoutePath = Attribute?.ApplicationAlias
            };
        }

        [HttpGet]
        public TreeNode GetRootNode([ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings)
            => CreateRootNode(queryStrings);

        /// <summary>
        /// GetNodes passes the call straight to GetTreeNodes, whereas Umbraco's tree controller
        /// also raises its TreeNodesRendering event so that handlers can change the nodes; this
        /// stub raises no such event.
        /// </summary>
        [HttpGet]
        public TreeNodeCollection GetNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings)
            => GetTreeNodes(id, queryStrings);

        /// <summary>
        /// GetMenu passes the call straight to GetMenuForNode, whereas Umbraco's raises
        /// MenuRendering so that handlers can change the menu; this stub raises nothing.
        /// </summary>
        [HttpGet]
        public MenuItemCollection GetMenu(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormDataCollection queryStrings)
            => GetMenuForNode(id, queryStrings);

        public TreeNode CreateTreeNode(string id, string parentId, FormDataCollection queryStrings, string title, string icon, bool hasChildren, string routePath)
        {
            return new TreeNode
            {
                Id = id,
                ParentId = parentId,
                Name = title,
                Icon = icon,
                HasChildren = hasChildren,
                RoutePath = routePath
            };
        }

        public TreeNode CreateTreeNode(string id, string parentId, FormDataCollection queryStrings, string title, string icon, bool hasChildren)
            => CreateTreeNode(id, parentId, queryStrings, title, icon, hasChildren, Attribute?.ApplicationAlias + "/" + TreeAlias + "/edit/" + id);

        public TreeNode CreateTreeNode(string id, string parentId, FormDataCollection queryStrings, string title, string icon)
            => CreateTreeNode(id, parentId, queryStrings, title, icon, false);
    }
}
