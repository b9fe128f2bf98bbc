// Stand-in for the Umbraco 8 host's web layer (Umbraco.Web.*): the back-office API and tree
// controller bases with the signed-in user, the authorization filters by section, trees and
// menus, the host context (UmbracoContext, WebSecurity) that the add-on's controllers read, and the
// published content cache over the content service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Models.Membership;
using Umbraco.Core.Services;

namespace Umbraco.Web
{
    public class WebSecurity
    {
        public IUser CurrentUser { get; set; }
    }

    /// <summary>The request's context: the signed-in back-office user.</summary>
    public class UmbracoContext
    {
        private static readonly System.Threading.AsyncLocal<UmbracoContext> current = new System.Threading.AsyncLocal<UmbracoContext>();

        public static UmbracoContext Current { get => current.Value; set => current.Value = value; }

        public WebSecurity Security { get; } = new WebSecurity();
    }

    public static class UriUtility
    {
        public static string ToAbsolute(string url) => url.StartsWith("~") ? url.Substring(1) : url;
    }
}

namespace Umbraco.Web.Mvc
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginControllerAttribute : Attribute
    {
        public PluginControllerAttribute(string areaName)
        {
            AreaName = areaName;
        }

        public string AreaName { get; }
    }
}

namespace Umbraco.Web.WebApi
{
    public abstract class UmbracoApiController : ApiController
    {
        public ServiceContext Services => Current.Services;
        public ILogger Logger => Current.Logger;
        public Core.Cache.AppCaches AppCaches => Current.Factory.GetInstance<Core.Cache.AppCaches>();
        public UmbracoContext UmbracoContext => UmbracoContext.Current;
        public WebSecurity Security => UmbracoContext.Current.Security;
    }

    /// <summary>Only for a signed-in back-office user.</summary>
    [Filters.UmbracoBackOfficeAuthorize]
    public abstract class UmbracoAuthorizedApiController : UmbracoApiController { }
}

namespace Umbraco.Web.WebApi.Filters
{
    /// <summary>Reads the query string into a FormDataCollection, as the trees ask for.</summary>
    public class HttpQueryStringModelBinder : IModelBinder
    {
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            bindingContext.Model = new FormDataCollection(actionContext.Request.RequestUri);
            return true;
        }
    }

    public class UmbracoBackOfficeAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool IsAuthorized(HttpActionContext actionContext)
            => UmbracoContext.Current?.Security.CurrentUser != null;
    }

    /// <summary>Lets through a user whose groups allow one of the sections.</summary>
    public class UmbracoApplicationAuthorizeAttribute : AuthorizeAttribute
    {
        private readonly string[] appNames;

        public UmbracoApplicationAuthorizeAttribute(params string[] appName)
        {
            appNames = appName;
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            var user = UmbracoContext.Current?.Security.CurrentUser;
            return user != null && appNames.Any(a => user.AllowedSections.Contains(a));
        }
    }

    /// <summary>Lets through a user allowed the section of one of the trees.</summary>
    public class UmbracoTreeAuthorizeAttribute : AuthorizeAttribute
    {
        private readonly string[] treeAliases;

        public UmbracoTreeAuthorizeAttribute(params string[] treeAliases)
        {
            this.treeAliases = treeAliases;
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            var user = UmbracoContext.Current?.Security.CurrentUser;
            if (user == null) return false;
            var sections = Current.Factory.GetInstance<Trees.TreeCollection>()
                .Where(t => treeAliases.Contains(t.TreeAlias)).Select(t => t.ApplicationAlias);
            return sections.Any(s => user.AllowedSections.Contains(s));
        }
    }
}

namespace Umbraco.Core.Models.PublishedContent
{
    public interface IPublishedContent
    {
        string Url { get; }
    }
}

namespace Umbraco.Web.PublishedCache
{
    using Umbraco.Core.Models;
    using Umbraco.Core.Models.PublishedContent;

    public interface IPublishedContentCache
    {
        IPublishedContent GetById(Guid contentId);
    }

    public interface IPublishedSnapshot
    {
        IPublishedContentCache Content { get; }
    }

    public interface IPublishedSnapshotAccessor
    {
        IPublishedSnapshot PublishedSnapshot { get; set; }
    }

    /// <summary>The published pages of the content service; a page's url is its names below its root, as "/about-us/".</summary>
    public class PublishedContentCache : IPublishedSnapshot, IPublishedContentCache, IPublishedSnapshotAccessor
    {
        private class Page : IPublishedContent
        {
            public string Url { get; set; }
        }

        private readonly IContentService contentService;

        public PublishedContentCache(IContentService contentService)
        {
            this.contentService = contentService;
        }

        public IPublishedContentCache Content => this;

        public IPublishedSnapshot PublishedSnapshot { get => this; set { } }

        public IPublishedContent GetById(Guid contentId)
        {
            var content = contentService.GetById(contentId);
            if (content == null || !content.Published) return null;
            var names = content.Path.Split(',').Skip(2).Select(id => contentService.GetById(int.Parse(id)).Name.ToLowerInvariant().Replace(' ', '-'));
            return new Page { Url = "/" + string.Concat(names.Select(n => n + "/")) };
        }
    }
}
