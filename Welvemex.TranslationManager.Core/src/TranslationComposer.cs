/*
 * Registers all of the translation add-on's services with Umbraco's composition at startup.
 * Configuration, the file service, repositories, licencing, relations and services are each
 * registered once per type as shared instances. Provider and value mapper collections are filled
 * by scanning loaded types for their interfaces. The two components run in the order they are
 * appended. The content app and the health checks are hooked into the back office.
 */
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Web;

using Welvemex.TranslationManager.Core.Notifications;
using Welvemex.TranslationManager.Core.Persistance.Repositories;
using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.App;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Physical;
using Welvemex.TranslationManager.Core.Tasks;
using Welvemex.TranslationManager.Core.Licencing;
using Welvemex.TranslationManager.Core.Configuration;
using Welvemex.TranslationManager.Core.ValueMappers;

namespace Welvemex.TranslationManager.Core
{
    /// <summary>
    /// IUserComposer runs after Umbraco's own composers, so these registrations are added on top of
    /// the core ones.
    /// </summary>
    public class TranslationComposer : IUserComposer
    {
        public void Compose(Composition composition)
        {
            // config settings
            composition.Configs.Add<TranslationManagerConfig>(() => new TranslationManagerConfig());
            // physical files
            composition.RegisterUnique<TranslationFileService>();
            // repos - needs to be hereso when the component starts
            // up they are ready
            composition.RegisterUnique<ITranslationAuditRepository, TranslationAuditRepository>();
            composition.RegisterUnique<ITranslationSetRepository, TranslationSetRepository>();
            composition.RegisterUnique<ITranslationNodeRepository, TranslationNodeRepository>();
            composition.RegisterUnique<ITranslationJobRepository, TranslationJobRepository>();
            composition.RegisterUnique<ITranslationPropertyRepository, TranslationPropertyRepository>();
            composition.RegisterUnique<ITranslationSetNoficiationsRepository, TranslationSetNotificationsRepository>();
            // licencing
            composition.RegisterUnique<TranslationLicenceService>();
            // relations
            composition.RegisterUnique<TranslationRelationService>();
            // providers
            composition.WithCollectionBuilder<TranslationProviderCollectionBuilder>()
                .Add(() => composition.TypeLoader.GetTypes<ITranslationProvider>());
            // value mappers
            composition.WithCollectionBuilder<ValueMapperCollectionBuilder>()
                .Add(() => composition.TypeLoader.GetTypes<IValueMapper>());
            // services
            composition.RegisterUnique<TranslationValueService>();
            composition.RegisterUnique<TranslationPropertyService>();
            composition.RegisterUnique<TranslationAuditService>();
            composition.RegisterUnique<TranslationSetService>();
            composition.RegisterUnique<TranslationNodeService>();
            composition.RegisterUnique<TranslationJobService>();
            // helpers - status stuff
            composition.RegisterUnique<TranslationStatusService>();
            // notification handlers
            composition.RegisterUnique<NotificationManager>();
            // auto-approve jobs
            composition.RegisterUnique<AutoApprover>();
            // components we want running backoffice only
            composition.Components()
                .Append<TranslationComponent>()
                .Append<ContentEventComponent>();

            composition.ContentApps()
                .Append<TranslationContentApp>();
            composition.HealthChecks()
                .Add<TranslationManagerHealthChecks>();
        }
    }
}
