namespace Welvemex.TranslationManager.Translator.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Web.Http;

    using HtmlAgilityPack;

    using Umbraco.Core;
    using Umbraco.Web.Mvc;
    using Umbraco.Web.WebApi;

    using Welvemex.TranslationManager.Translator.Users;

    [PluginController("translator")]
    public class TranslatorApiController : UmbracoAuthorizedApiController
    {
        private readonly Core.Services.TranslationNodeService _nodeService;
        private readonly Core.Services.TranslationJobService _jobService;
        private readonly Core.Services.TranslationSetService _setService;
        private readonly LangUserService _langUserService;

        public TranslatorApiController(Core.Services.TranslationNodeService nodeService, Core.Services.TranslationJobService jobService, Core.Services.TranslationSetService setService)
        {
            _nodeService = nodeService;
            _jobService = jobService;
            _setService = setService;
            _langUserService = TranslatorContext.Current.LangUserService;
        }

        private List<FragmentInfo> Fragments = new List<FragmentInfo>() 
        { 
            new FragmentInfo() { Name = "umbraco_macro", NewName = "ul", ClassName="umb-macro-holder mceNonEditable" },
        };

        [HttpGet]
        public IEnumerable<SummaryInfo> GetLanguageCounts()
        {
            var summaries = new List<SummaryInfo>();
            var user = Security.CurrentUser;
            bool admin = user.Groups.Any(x => x.Alias.InvariantEquals("admin"));
            foreach (var culture in GetVisibleCultures(user.Id, admin).OrderBy(x => x.DisplayName))
            {
                var jobs = _jobService.GetActiveJobsByProvider(Translator.ProviderKey, culture.Name, 1);
                summaries.Add(new SummaryInfo { CultureName = culture.Name, Name = culture.DisplayName, Count = jobs.TotalItems});
            }
            return summaries;
        }

        private IEnumerable<Core.Models.CultureInfoView> GetVisibleCultures(int userId, bool admin)
        {
            var cultures = _setService.GetSetCultures();
            if (cultures.Any())
            {
                var visibleCultures = cultures;
                if (!admin)
                {
                    var users = TranslatorContext.Current.LangUserService.GetAll();
                    var userLangs = users.Where(x => x.UserId == userId).Select(x => x.CultureName);
                    if (userLangs.Any())
                    {
                        visibleCultures = cultures.Where(x => userLangs.Contains(x.Name));
                    }
                    else
                    {
                        var securedLangs = users.Select(x => x.CultureName).Distinct();
                        visibleCultures = cultures.Where(x => !securedLangs.Contains(x.Name));
                    }
                }
                return visibleCultures;
            }
            return new List<Core.Models.CultureInfoView>();
        }

        [HttpGet]
        public Umbraco.Core.Models.PagedResult<Core.Models.TranslationJob> GetTranslations(string id, int page)
        {
            if (!_langUserService.HasAccess(Security.CurrentUser, id))
            {
                throw new UnauthorizedAccessException("You do not have permissions to view this language");
            }
            return _jobService.GetActiveJobsByProvider(Translator.ProviderKey, id, page);
        }

        public bool SubmitJob(int id)
        {
            var job = _jobService.Get(id);
            if (job == null)
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            if (!_langUserService.HasAccess(Security.CurrentUser, job.TargetCulture.Name))
            {
                throw new UnauthorizedAccessException("You do not have permissions to edit this language");
            }

            var result = _jobService.ReturnJob(job);

            return result.Success;
        }

        public bool UpdateProperties(int id, IEnumerable<Core.Models.TranslationPropertyGroup> groups)
        {
            if (groups == null || !groups.Any())
            {
                throw new ArgumentNullException("groups", "No updates where recevied");
            }

            var node = _nodeService.Get(id);
            if (node == null)
            {
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            if (!_langUserService.HasAccess(Security.CurrentUser, node.Culture.Name))
            {
                throw new UnauthorizedAccessException("You do not have permissions to edit this language");
            }

            var hasUntranslatedValues = false;

            foreach (var group in groups)
            {
                foreach (var field in group.Properties)
                {
                    field.Source = ReInsertFragments(field.Source);
                    field.Target = ReInsertFragments(field.Target);

                    if (field.NodeKey == node.Key)
                    {
                        _nodeService.SaveProperty(field);
                    }

                    if (!CheckIfValuesAreTranslated(field.Target))
                    {
                        hasUntranslatedValues = true;
                    }
                }
            }

            if (hasUntranslatedValues)
            {
                node.Status = Core.Models.NodeStatus.PartiallyComplete;
            }
            else
            {
                node.Status = Core.Models.NodeStatus.Translated;
            }

            _nodeService.Save(node, false);

            return true;
        }

        private bool CheckIfValuesAreTranslated(Core.Models.TranslationValue value)
        {
            if (!string.IsNullOrEmpty(value.Value) && !value.Translated)
            {
                return false;
            }

            if (value.HasChildValues())
            {
                foreach (var innerValue in value.InnerValues)
                {
                    if (!CheckIfValuesAreTranslated(innerValue.Value))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public Core.Models.TranslationNode GetNode(int id)
        {
            var node = _nodeService.Get(id);
            if (node == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            if (!_langUserService.HasAccess(Security.CurrentUser, node.Culture.Name))
            {
                throw new UnauthorizedAccessException("You do not have permissions to view this language");
            }

            //sanitize umbploaders
            for (int i = 0; i < node.Groups.Count; i++)
            {
                for (int j = 0; j < node.Groups[i].Properties.Count; j++)
                {
                    node.Groups[i].Properties[j].Source = this.SanitizeFragments(node.Groups[i].Properties[j].Source);
                    node.Groups[i].Properties[j].Target = this.SanitizeFragments(node.Groups[i].Properties[j].Target);
                }
            }

            return node;
        }

        public Core.Models.TranslationValue SanitizeFragments(Core.Models.TranslationValue value)
        {
            if (!String.IsNullOrWhiteSpace(value.Value) && value.HtmlControl)
            {
                var doc = this.LoadDocument(value.Value);

                foreach (var fragment in this.Fragments)
                {
                    var html_fragments = doc.SelectNodes("//" + fragment.Name.ToLower());
                    if (html_fragments != null)
                    {
                        foreach (var html_fragment in html_fragments)
                        {
                            html_fragment.Name = fragment.NewName;

                            if (html_fragment.HasAttributes)
                            {
                                var info = HtmlNode.CreateNode("<li>");
                                info.InnerHtml = "<em>Information Only - do not edit these values</em>";
                                html_fragment.AppendChild(info);

                                foreach (var attr in html_fragment.Attributes)
                                {
                                    if (!attr.Name.InvariantEquals("macroalias"))
                                    {
                                        var attrNode = HtmlNode.CreateNode("<li>");
                                        attrNode.InnerHtml = attr.Value;
                                        attrNode.SetAttributeValue("id", attr.Name);
                                        html_fragment.AppendChild(attrNode);
                                    }
                                }

                                // RE Add macroalias
                                if (html_fragment.Attributes["macroalias"] != null)
                                {
                                    html_fragment.SetAttributeValue("id", html_fragment.Attributes["macroAlias"].Value);
                                }
                            }

                            html_fragment.SetAttributeValue("class", fragment.ClassName);
                        }
                    }
                }

                value.Value = doc.WriteTo();
            }

            if (value.HasChildValues())
            {
                foreach (var innerValue in value.InnerValues.Keys.ToArray())
                {
                    value.InnerValues[innerValue] = this.SanitizeFragments(value.InnerValues[innerValue]);
                }
            }

            return value;
        }

        public Core.Models.TranslationValue ReInsertFragments(Core.Models.TranslationValue value)
        {
            if (!String.IsNullOrWhiteSpace(value.Value) && value.HtmlControl)
            {
                // Fix for wrongly set endtags .. we make this tag a void element
                HtmlNode.ElementsFlags["umbraco_macro"] = HtmlElementFlag.Empty;
                var doc = this.LoadDocument(value.Value);

                foreach (var fragment in this.Fragments)
                {
                    var html_fragments = doc.SelectNodes("//" + fragment.NewName + "[@class=\"" + fragment.ClassName + "\"]");
                    if (html_fragments != null)
                    {
                        foreach (var html_fragment in html_fragments)
                        {
                            html_fragment.Name = fragment.Name;

                            if (html_fragment.HasChildNodes)
                            {
                                if (html_fragment.Attributes["id"] != null)
                                {
                                    html_fragment.SetAttributeValue("macroAlias", html_fragment.Attributes["id"].Value);
                                    html_fragment.Attributes.Remove("id");
                                }

                                html_fragment.Attributes.Remove("class");

                                foreach (var chNode in html_fragment.ChildNodes)
                                {
                                    if (chNode.Attributes["id"] != null)
                                    {
                                        html_fragment.SetAttributeValue(chNode.Attributes["id"].Value, chNode.InnerText);
                                    }
                                }

                                // Clear all umbraco info
                                html_fragment.RemoveAllChildren();
                            }

                        }
                    }
                }

                value.Value = doc.WriteTo();
            }

            if (value.HasChildValues())
            {
                foreach (var innerValue in value.InnerValues.Keys.ToArray())
                {
                    value.InnerValues[innerValue] = this.ReInsertFragments(value.InnerValues[innerValue]);
                }
            }

            return value;
        }

        private HtmlNode LoadDocument(string html)
        {
            var document = new HtmlDocument();
            document.OptionOutputOriginalCase = true;
            document.LoadHtml(html);
            return document.DocumentNode;
        }

        public class SummaryInfo
        {
            public string CultureName { get; set; }
            public string Name { get; set; }
            public long Count { get; set; }
        }

        public class FragmentInfo
        {
            public string Name { get; set; }
            public string NewName { get; set; }
            public string ClassName { get; set; }
        }
    }
}
