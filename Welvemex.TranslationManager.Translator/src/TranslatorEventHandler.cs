using Welvemex.TranslationManager.Translator.Migrations.TargetOneZero;
using Welvemex.TranslationManager.Translator.Users;
using System;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Models.Sections;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;
using Umbraco.Web;

namespace Welvemex.TranslationManager.Translator
{
    /// <summary>
    /// rather than getting all complicated with config
    /// sections are "surfaced" inside TM itself. we just need to make sure it is there.
    /// </summary>
    public class TranslatorSection : ISection
    {
        public string Alias => Translator.alias;
        public string Name => "Translator";
    }

    public class TranslatorComposer : IUserComposer
    {
        public void Compose(Composition composition)
        {
            composition.Sections().Append<TranslatorSection>();
            composition.RegisterUnique<LangUserRepository>();
            composition.RegisterUnique<LangUserService>();
            composition.Components().Append<TranslatorEventHandler>();
        }
    }

    internal class TranslatorEventHandler : IComponent
    {
        private readonly IScopeProvider scopeProvider;
        private readonly IMigrationBuilder migrationBuilder;
        private readonly IUserService userService;
        private readonly LangUserService langUserService;
        private readonly ILogger logger;

        public TranslatorEventHandler(IScopeProvider scopeProvider, IMigrationBuilder migrationBuilder,
            IUserService userService, LangUserService langUserService, ILogger logger)
        {
            this.scopeProvider = scopeProvider;
            this.migrationBuilder = migrationBuilder;
            this.userService = userService;
            this.langUserService = langUserService;
            this.logger = logger;
        }

        /// <summary>
        /// Startup order matters: the migrations give the section to the default group, and the
        /// context is set last.
        /// </summary>
        public void Initialize()
        {
			// ok if we are using this - we need to make sure
	        // the translations manager tables are updated.
            ApplyMigrations("Translator");

            // Runs even when migrations fail or are skipped, so the service is always bound to the
            // live database context.
            TranslatorContext.EnsureContext(langUserService);
        }

        public void Terminate()
        {
        }

        /// <summary>
        ///  run any TM table migrations
        ///  most of the migrations will be empty (because TM itself does all the work to keep 
        ///  the tables updated) but should any tables need to have work done in them that TM
        ///  does not do - this is where we do it.
        /// </summary>
        /// <param name="productName">product name ('translator')</param>
        private void ApplyMigrations(string productName)
        {
            // The plan's state is stored per product, so only the steps after it run.
            var plan = new MigrationPlan(productName)
                .From(string.Empty)
                .To<MigrationCreateLangUserTable>("0.0.4");

            logger.Info<TranslatorEventHandler>("Migration Setup");
            try
            {
                new Upgrader(plan).Execute(scopeProvider, migrationBuilder, logger);

                // when we execute, the migration might create a new section
                // the section will / might miss the default user.
                AddSectionsToDefaultUser(userService, logger);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so a bad migration cannot stop the site from
                // starting.
                logger.Error<TranslatorEventHandler>("Error running migration", ex);
            }
        }

        /// <summary>
        /// Gives the admin group access to the translator section after migrations, since a newly
        /// created section may not be granted to them.
        /// </summary>
        private void AddSectionsToDefaultUser(IUserService services, ILogger logger)
        {
            var defaultUserGroup = services.GetUserGroupByAlias("admin");
            if (defaultUserGroup != null && !defaultUserGroup.AllowedSections.Contains(Translator.alias))
            {
                defaultUserGroup.AddAllowedSection(Translator.alias);
                services.Save(defaultUserGroup);
            }
        }
    }
}
