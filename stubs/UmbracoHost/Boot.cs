// Stand-in for the Umbraco 8 host program's start: loads the add-on assemblies beside it, installs
// their App_Plugins files into the site folder, registers the host's services over the site
// folder's seed data and SQLite database, runs the composers, then starts the components.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using LightInject;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Core.Composing;
using Umbraco.Core.Configuration;
using Umbraco.Core.Configuration.UmbracoSettings;
using Umbraco.Core.IO;
using Umbraco.Core.Logging;
using Umbraco.Core.Migrations;
using Umbraco.Core.Scoping;
using Umbraco.Core.Services;
using Umbraco.Core.Services.Implement;
using Umbraco.Web;
using Umbraco.Web.Trees;

namespace UmbracoHost
{
    /// <summary>
    /// Composers are picked only by their RuntimeLevel attribute, with a missing attribute counting
    /// as Run, and they run in the order the type loader lists them. Umbraco 8's own boot also
    /// orders composers by ComposeAfter and ComposeBefore and leaves out those marked Disable; this
    /// stub does neither.
    /// </summary>
    public class Site
    {
        private ComponentCollection components;

        public Factory Factory { get; private set; }

        public static Site Boot(string siteFolder)
        {
            var site = new Site();
            site.Start(Path.GetFullPath(siteFolder));
            return site;
        }

        private void Start(string root)
        {
            IOHelper.Root = root;
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var dll in Directory.GetFiles(bin, "Welvemex.*.dll"))
                Assembly.LoadFrom(dll);
            InstallPlugins(Path.Combine(bin, "App_Plugins"), Path.Combine(root, "App_Plugins"));
            Directory.CreateDirectory(Path.Combine(root, "App_Data"));

            var logger = new ConsoleLogger();
            var data = SiteData.Load(Path.Combine(root, "App_Data", "site.json"));
            var configs = new Configs();
            configs.Add<IUmbracoSettingsSection>(() => new UmbracoSettings(IOHelper.MapPath("~/config/umbracoSettings.config")));
            configs.Add<Umbraco.Core.Configuration.Grid.IGridConfig>(() => new Umbraco.Core.Configuration.Grid.GridConfig(IOHelper.MapPath("~/config/grid.editors.config.js")));

            Factory = new Factory();
            var container = Factory.Container;
            container.RegisterInstance<ILogger>(logger);
            container.RegisterInstance<IProfilingLogger>(logger);
            container.RegisterInstance<IRuntimeState>(new RuntimeState());
            var scopeProvider = new ScopeProvider("Data Source=" + Path.Combine(root, "App_Data", "umbraco.sqlite") + ";Version=3;BinaryGUID=False") { Logger = logger };
            container.RegisterInstance<IScopeProvider>(scopeProvider);
            container.RegisterInstance<IScopeAccessor>(scopeProvider);
            container.RegisterInstance<IMigrationBuilder>(new MigrationBuilder(Factory));
            container.RegisterInstance(new AppCaches());

            var relations = new RelationService(data);
            var contentTypes = new ContentTypeService(data);
            var content = new ContentService(data, contentTypes, relations);
            var services = new ServiceContext
            {
                ContentService = content,
                ContentTypeService = contentTypes,
                DataTypeService = new DataTypeService(data),
                LocalizationService = new LocalizationService(data),
                DomainService = new DomainService(data),
                EntityService = new EntityService(content),
                RelationService = relations,
                UserService = new UserService(data),
                TextService = new LocalizedTextService(root)
            };
            container.RegisterInstance(services);
            container.RegisterInstance(services.ContentService);
            container.RegisterInstance(services.ContentTypeService);
            container.RegisterInstance(services.DataTypeService);
            container.RegisterInstance(services.LocalizationService);
            container.RegisterInstance(services.DomainService);
            container.RegisterInstance(services.EntityService);
            container.RegisterInstance(services.RelationService);
            container.RegisterInstance(services.UserService);
            container.RegisterInstance(services.TextService);
            container.RegisterInstance<Umbraco.Web.PublishedCache.IPublishedSnapshotAccessor>(new Umbraco.Web.PublishedCache.PublishedContentCache(content));

            var typeLoader = new TypeLoader();
            var controllers = typeLoader.GetTypes<ApiController>().ToList();
            foreach (var controller in controllers)
                container.Register(controller, new PerRequestLifeTime());
            container.RegisterInstance(TreeCollection.FromTypes(controllers));

            Current.Configs = configs;
            var composition = new Composition(Factory, typeLoader, configs, container.GetInstance<IRuntimeState>());
            // What Umbraco's own composers find by type.
            composition.HealthChecks().Add(() => typeLoader.GetTypes<Umbraco.Web.HealthCheck.HealthCheck>());
            composition.Dashboards().Add(() => typeLoader.GetTypes<Umbraco.Core.Dashboards.IDashboard>());
            composition.Actions().Add(() => typeLoader.GetTypes<Umbraco.Web.Actions.IAction>());
            foreach (var composerType in typeLoader.GetTypes<IComposer>()
                .Where(t => (t.GetCustomAttribute<RuntimeLevelAttribute>()?.MinLevel ?? RuntimeLevel.Run) <= RuntimeLevel.Run))
            {
                logger.Info<Site>("Composing {composer}", composerType.Name);
                ((IComposer)Activator.CreateInstance(composerType)).Compose(composition);
            }

            Current.Factory = composition.CreateFactory();
            components = Factory.GetInstance<ComponentCollection>();
            components.Initialize();
            logger.Info<Site>("Site {root} started", root);
        }

        /// <summary>Copies the add-ons' App_Plugins files that the site doesn't have yet, as installing a package does.</summary>
        private static void InstallPlugins(string from, string to)
        {
            if (!Directory.Exists(from)) return;
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                if (File.Exists(target)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public void Stop()
        {
            components?.Terminate();
            components = null;
        }
    }
}
