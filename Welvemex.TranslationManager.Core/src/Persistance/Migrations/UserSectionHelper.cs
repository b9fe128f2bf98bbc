/*
 * Grants a backoffice section alias to the default administrator, choosing the mechanism by the
 * running Umbraco version. Before 7.7.0 the alias is added to the user with id 0; from 7.7.0 on it
 * goes to the user group with alias admin. In both paths nothing is saved when the user or group
 * is missing or already has the alias.
 */
using System;
using System.Linq;

using Semver;

using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Core.Logging;
using Umbraco.Core.Models.Membership;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations
{
    public class UserSectionHelper
    {
        private IUserService _userService = null;
        private ILogger _logger;

        public UserSectionHelper(IUserService userService, ILogger logger)
        {
            _userService = userService;
            _logger = logger;
        }

        public void AddSectionsToDefaultUser(string alias)
        {
            var umbVersion = UmbracoVersion.Current;

            // The two version checks are complementary, so exactly one branch runs for any
            // version.
            if (umbVersion < new Version(7, 7, 0))
            {
                AddSectionSevenSix(alias);
            }

            if (umbVersion >= new Version(7, 7, 0))
            {
                AddSectionSevenSeven(alias);
            }
        }


        /// <summary>
        /// Adds the TranslatePlus! section to the applicaiton sections
        /// for the default admin user.
        /// </summary>
        private void AddSectionSevenSix(string alias)
        {
            IUser defaultUser = _userService.GetUserById(0);

            if (defaultUser != null)
            {
                if (defaultUser.AllowedSections.Contains(alias))
                    return;

                defaultUser.AddAllowedSection(alias);
                _userService.Save(defaultUser, raiseEvents:true);
            }
        }

        private void AddSectionSevenSeven(string alias)
        {
            IUserGroup defaultUserGroup = _userService.GetUserGroupByAlias("admin");
            if (defaultUserGroup != null)
            {
                if (defaultUserGroup.AllowedSections.Contains(alias))
                    return;

                defaultUserGroup.AddAllowedSection(alias);
                // A failure while saving the group is logged as a warning and not rethrown, so the
                // caller cannot tell whether the section was granted.
                try
                {
                    _userService.Save(defaultUserGroup, raiseEvents:true);
                }
                catch(Exception e)
                {
                    _logger.Warn<UserSectionHelper>("Caught Exception from User Service: {0}", () => e.Message);
                };
            }
        }
    }
}
