/*
 * Decides, for each item opened in the editor, whether to show the translation content app. Only
 * content found in a master set by the set service qualifies. The app then shows only for users in
 * a group aliased admin (matched case-insensitively) or in a group whose permissions include the
 * manage permission string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Web.Mvc;

using Umbraco.Core.Models.Membership;
using Umbraco.Core.Models.ContentEditing;
using Umbraco.Core.Models;

using Welvemex.TranslationManager.Core.Services;

namespace Welvemex.TranslationManager.Core.App
{
    public class TranslationContentApp : IContentAppFactory
    {
        private readonly TranslationSetService setService;

        public TranslationContentApp(TranslationSetService setService)
        {
            this.setService = setService;
        }

        public ContentApp GetContentAppFor(object source, IEnumerable<IReadOnlyUserGroup> userGroups)
        {
            if(source is IContent content && ShowApp(content, userGroups))
            {
                return new ContentApp
                {
                    Alias = Translate.App.Alias,
                    Name = Translate.App.Name,
                    Icon = Translate.App.Icon,
                    View = Translate.App.View,
                    Weight = 0
                };
            }

            // Returning null hides the app, which covers media, members and content that fails the
            // checks.
            return null;
        }

        private bool ShowApp(IContent content, IEnumerable<IReadOnlyUserGroup> userGroups)
        {
            // The set lookup runs first, so even administrators see no app on content outside
            // every master set.
            if (!setService.IsInAnyMasterSet(content)) return false;

            if (userGroups.Any(x => x.Alias.InvariantEquals("admin"))) return true;

            if (userGroups.Any(x => x.Permissions.Contains(Translate.Permissions.Manage)))
                return true;

            return false;
        }
    }
}
