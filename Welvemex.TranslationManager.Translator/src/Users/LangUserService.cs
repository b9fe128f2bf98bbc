/*
 * Wraps each repository call in its own auto-completing scope, so the repository always finds an
 * ambient database, and decides which cultures a user may work on. Create avoids a second link for
 * the same user and culture. HasAccess treats the table as an opt-in list: only users with at
 * least one link are restricted, and only to the cultures linked to them.
 */
using System.Linq;
using Welvemex.TranslationManager.Core;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models.Membership;
using Umbraco.Core.Scoping;

namespace Welvemex.TranslationManager.Translator.Users
{
    using System.Collections.Generic;

    internal class LangUserService
    {
        readonly LangUserRepository _langRepo;
        readonly IScopeProvider _scopeProvider;
        readonly ILogger _logger;

        public LangUserService(IScopeProvider scopeProvider, LangUserRepository langRepo, ILogger logger)
        {
            _scopeProvider = scopeProvider;
            _langRepo = langRepo;
            _logger = logger;
        }

        public IEnumerable<LanguageUser> GetAll(params int[] ids)
        {
            // With no ids passed, every link comes back; the scope completes when it is disposed,
            // after the rows have been fetched.
            using (_scopeProvider.CreateScope(autoComplete: true))
                return _langRepo.GetAll(ids);
        }

        public IEnumerable<LanguageUser> GetByUser(int userId)
        {
            using (_scopeProvider.CreateScope(autoComplete: true))
                return _langRepo.GetByUserId(userId);
        }

        public IEnumerable<LanguageUser> GetLanguage(string cultureName)
        {
            using (_scopeProvider.CreateScope(autoComplete: true))
                return _langRepo.GetByLanguage(cultureName);
        }

        public LanguageUser Get(int userId, string cultureName)
        {
            using (_scopeProvider.CreateScope(autoComplete: true))
                return _langRepo.Get(userId, cultureName);
        }

        public LanguageUser Get(int id)
        {
            using (_scopeProvider.CreateScope(autoComplete: true))
                return _langRepo.Get(id);
        }

        public LanguageUser Create(int userId, string cultureName)
        {
            // The lookup runs in its own scope before the save scope opens; when the pair already
            // exists, that row is returned and nothing is written.
            var exist = Get(userId, cultureName);
            if (exist == null)
            {
                // LangId stays at its default; a new link stores only the user and the culture.
                var newUser = new LanguageUser();
                newUser.UserId = userId;
                newUser.CultureName = cultureName;
                using (_scopeProvider.CreateScope(autoComplete: true))
                    return _langRepo.Save(newUser);
            }
            return exist;
        }

        public LanguageUser Save(LanguageUser languageUser)
        {
            using (_scopeProvider.CreateScope(autoComplete: true))
                return _langRepo.Save(languageUser);
        }

        public void Delete(LanguageUser languageUser)
        {
            // Only the Id of the passed link is used, so a detached object with the right key
            // works as well.
            using (_scopeProvider.CreateScope(autoComplete: true))
                _langRepo.Delete(languageUser.Id);
        }

        public void Delete(int id)
        {
            using (_scopeProvider.CreateScope(autoComplete: true))
                _langRepo.Delete(id);
        }


        /// <summary>
        /// Only a group with the alias "admin", in any letter case, makes a user admin.
        /// </summary>
        public bool HasAccess(IUser user, string langName)
        {
            bool admin = user.Groups.Any(x => x.Alias.InvariantEquals("admin"));
            return HasAccess(user.Id, langName, admin);
        }


        public bool HasAccess(int userId, string langName, bool admin)
        {
            // admin can see all
            if (admin)
            {
                return true;
            }

            // Every link is loaded on each check and then filtered in memory.
            var users = GetAll();
            if (users.Any())
            {
                // this user is restricted - only if they are in the list
                if (users.Any(x => x.UserId == userId))
                {
                    // With links {user 5: fr-FR, user 5: de-DE}, user 5 gets fr-FR but not es-ES,
                    // while user 7, who has no links, gets any culture; names must match exactly,
                    // case included.
                    return users.Any(x => x.UserId == userId && x.CultureName == langName);
                }
                else
                {
                    // this user is NOT in the list - so has access to any lang
                    return true;
                }
            }
            else
            {
                // there are no assignments - so everyone has access to everything.
                return true;
            }
        }
    }
}
