/*
 * Exposes backoffice API endpoints under the "translator" plugin area for reading and changing
 * which users are assigned to which languages. All of them go through the shared LangUserService.
 * The read endpoints pass straight through to that service. Delete, Add and SaveUsers first call
 * EnsureAdmin, which throws for users outside the "admin" group. SaveUsers makes one culture's
 * assignment list match the posted users and gives each of them the "translator" user group when
 * they lack that section.
 */
namespace Welvemex.TranslationManager.Translator.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Web.Http;

    using Umbraco.Core;
    using Umbraco.Core.Logging;
    using Umbraco.Core.Models.Membership;
    using Umbraco.Web.Mvc;
    using Umbraco.Web.WebApi;

    using Welvemex.TranslationManager.Translator.Users;

    [PluginController("translator")]
    public class TranslatorLangUserApiController : UmbracoAuthorizedApiController
    {
        private readonly LangUserService _langUserService;

        public TranslatorLangUserApiController()
        {
            // The service comes from TranslatorContext.Current rather than the constructor, so
            // that context must already be available when the controller is created.
            _langUserService = TranslatorContext.Current.LangUserService;
        }

        [HttpGet]
        public bool GetApiService()
        {
            // hitting this just instances the api service
            return true;
        }

        [HttpGet]
        public IEnumerable<LanguageUser> GetByLanguage(string id)
        {
            // Here id is a culture name, not a numeric key.
            return _langUserService.GetLanguage(id);
        }
        [HttpGet]
        public IEnumerable<LanguageUser> GetByUser(int id)
        {
            return _langUserService.GetByUser(id);
        }

        [HttpGet]
        public IEnumerable<LanguageUser> GetAll()
        {
            return _langUserService.GetAll();
        }

        [HttpGet]
        public void Delete(int id)
        {
            EnsureAdmin();
            _langUserService.Delete(id);
        }

        [HttpPost]
        public LanguageUser Add(int id, string cultureName)
        {
            EnsureAdmin();
            // When this user and culture already have an assignment it is returned as is, so
            // repeating the post does not call Create.
            var lu = _langUserService.Get(id, cultureName);
            if (lu == null)
            {
                return _langUserService.Create(id, cultureName);
            }
            return lu;
        }

        [HttpPost]
        public bool SaveUsers(string id, IEnumerable<LanguageUser> users)
        {
            EnsureAdmin();

            // the idea here is 
            // for every user passed in we make 
            // sure we have a langUser for that user

            foreach (var user in users)
            {
                this._langUserService.Create(user.UserId, id);
                // A null result means the posted UserId matches no backoffice user. The assignment
                // is still created above; only the group step is skipped.
                var theuser = this.Services.UserService.GetUserById(user.UserId);
                if (theuser != null)
                {
                    // Users whose allowed sections already include "translator" are left
                    // unchanged. Otherwise the "translator" group is added and the user is saved.
                    var sections = theuser.AllowedSections.ToArray();
                    if (!sections.Contains("translator"))
                    {
                        theuser.AddGroup(this.Services.UserService.GetUserGroupByAlias("translator"));
                        this.Services.UserService.Save(theuser);
                    }
                }
            }
            // then for all the langUsers that we 
            // have that aren't in the users list - delete them.
            foreach (var user in _langUserService.GetLanguage(id).Where(x => !users.Any(y => y.UserId == x.UserId)))
            {
                // Removes assignments for this culture whose UserId is not among the posted users.
                // For example, stored users 3 and 7 with only 3 posted leaves just 3.
                _langUserService.Delete(user.Id);
            }

            return true;
        }

        /// <summary>
        /// Only admins give or take language access, as only they see every language.
        /// </summary>
        private void EnsureAdmin()
        {
            // The alias comparison ignores case, so a group aliased "Admin" also passes.
            if (!Security.CurrentUser.Groups.Any(x => x.Alias.InvariantEquals("admin")))
            {
                throw new UnauthorizedAccessException("You do not have permissions to change language users");
            }
        }

        [HttpGet]
        public IEnumerable<UserView> GetUsers()
        {
            long count;
            // Requests page 0 with a page size of 1000, so at most 1000 users come back. The total
            // written to count is not passed on.
            var users = Services.UserService.GetAll(0, 1000, out count);
            this.Logger.Debug<TranslatorLangUserApiController>("Loaded: {0} ", () => users.Count());
            // Only Id and Name reach the client.
            return users.Select(x => new UserView() { Id = x.Id, Name = x.Name });
        }

        public class UserView
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }
    }
}
