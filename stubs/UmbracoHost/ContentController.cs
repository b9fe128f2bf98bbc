// Stand-in for the Umbraco 8 back office's content editor calls, in plain form: save a page (values
// by property alias, or "alias@culture" for a culture variant; names by culture), publish it or
// not, and sort the pages under a parent. Each goes through IContentService as the back office does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Umbraco.Core.Models;
using Umbraco.Web.WebApi;

namespace UmbracoHost
{
    public class ContentSaveModel
    {
        public int Id { get; set; }
        public int ParentId { get; set; } = -1;
        public string ContentTypeAlias { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();
        public bool Publish { get; set; }
        public string Culture { get; set; }
    }

    public class ContentController : UmbracoAuthorizedApiController
    {
        /// <summary>A page's names and values, as the editor shows them: by alias, or "alias@culture".</summary>
        [HttpGet]
        public object GetById(int id)
        {
            var content = (Content)Services.ContentService.GetById(id);
            if (content == null) throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
            return new
            {
                content.Id,
                content.Name,
                content.ParentId,
                content.Published,
                content.Edited,
                Names = content.CultureInfos.ToDictionary(c => c.Key, c => c.Value.Name),
                Values = content.Properties.SelectMany(p => p.Values.Select(v => new { Key = p.Alias + (v.Culture == null ? "" : "@" + v.Culture), v.EditedValue }))
                    .ToDictionary(v => v.Key, v => v.EditedValue),
                Apps = Umbraco.Core.Composing.Current.Factory.GetInstance<Umbraco.Web.ContentApps.ContentAppFactoryCollection>()
                    .GetContentAppsFor(content, Security.CurrentUser.Groups)
            };
        }

        [HttpPost]
        public object PostSave(ContentSaveModel model)
        {
            var contentService = Services.ContentService;
            var content = model.Id > 0
                ? contentService.GetById(model.Id)
                : new Content(model.Name, model.ParentId, (ContentType)Services.ContentTypeService.Get(model.ContentTypeAlias));
            if (content == null) throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);

            if (model.Id > 0 && model.Name != null) content.Name = model.Name;
            foreach (var name in model.Names)
                content.SetCultureName(name.Value, name.Key);
            foreach (var value in model.Values)
            {
                var alias = value.Key.Split('@');
                var text = value.Value.Type == JTokenType.String ? (string)value.Value : value.Value.ToString(Newtonsoft.Json.Formatting.None);
                content.SetValue(alias[0], text, alias.Length > 1 ? alias[1] : null);
            }

            var userId = Security.CurrentUser.Id;
            var success = model.Publish
                ? contentService.SaveAndPublish(content, model.Culture ?? "*", userId).Success
                : contentService.Save(content, userId).Success;
            return new { content.Id, content.VersionId, Success = success };
        }

        [HttpPost]
        public bool PostSort(int parentId, [FromBody] int[] ids)
        {
            var contentService = Services.ContentService;
            // Each page is saved on its own, with its position in ids as its SortOrder. Umbraco
            // 8's back office sorts through IContentService.Sort in one call, which raises the
            // Sorting and Sorted events; these separate saves do not raise them.
            for (var i = 0; i < ids.Length; i++)
            {
                var content = contentService.GetById(ids[i]);
                if (content.ParentId != parentId) return false;
                content.SortOrder = i;
                contentService.Save(content, Security.CurrentUser.Id);
            }
            return true;
        }
    }
}
