/*
 * Holds one process-wide set of translation services, reached through Current. Current builds the
 * instance lazily from ApplicationContext.Current but does not load providers or mappers.
 * EnsureContext replaces the instance and then fills Providers and ValueMappers by scanning loaded
 * types. The constructor builds the services in dependency order: the relation service, using the
 * configured relation type, is first, and the node and job services, which take others as
 * arguments, are last. Providers are keyed by their Key, and value mappers by editor alias,
 * filtered by the preferred mappers named in config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.ValueMappers;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.ObjectResolution;

namespace Welvemex.TranslationManager.Core
{
    public class TranslationManagerContext
    {
        private static TranslationManagerContext _instance;
        /// <summary>
        /// The null check has no lock, and an instance built here keeps Providers and ValueMappers
        /// null until EnsureContext runs.
        /// </summary>
        public static TranslationManagerContext Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TranslationManagerContext(
                        ApplicationContext.Current.DatabaseContext,
                        ApplicationContext.Current.Services,
                        ApplicationContext.Current.ApplicationCache,
                        ApplicationContext.Current.ProfilingLogger.Logger);

                }
                return _instance;
            }
        }

        /// <summary>
        /// The services are assigned once in the constructor and shared by every caller of Current.
        /// </summary>
        public readonly TranslationNodeService NodeService;
        public readonly TranslationSetService SetService;
        public readonly TranslationValueService ValueService;
        public readonly TranslationJobService JobService;
        public readonly TranslationRelationService RelationProxyService;

        /// <summary>
        /// list of loaded providers
        /// </summary>
        public Dictionary<Guid, ITranslationProvider> Providers;
        /// <summary>
        /// Keyed by property editor alias, with one mapper per alias, filled by LoadMappers.
        /// </summary>
        public Dictionary<String, IValueMapper> ValueMappers;

        /// <summary>
        /// Ensure that we have set up the TMC
        /// this is mostly to fix a resolver timing issue, where a
        /// property editor calls the manager before it's been created.
        /// </summary>
        /// <param name="logger"></param>
        public static void EnsureContext(DatabaseContext dbContext, Umbraco.Core.Services.ServiceContext services, CacheHelper cacheHelper, ILogger logger)
        {
            // Each call builds a new instance and replaces the current one, so code still holding
            // the old instance keeps its old services.
            _instance = new TranslationManagerContext(dbContext, services, cacheHelper, logger);

            // now that the context is created .. 
            _instance.LoadProviders(logger);
            _instance.LoadMappers(logger);
        }

        private TranslationManagerContext(
            DatabaseContext dbContext,
            Umbraco.Core.Services.ServiceContext services,
            CacheHelper cacheHelper,
            Umbraco.Core.Logging.ILogger logger)
        {
            // The relation type alias comes from core config, defaulting to relateDocumentOnCopy.
            string relationType = TranslateConfigHelper.GetCoreAttribSetting("relationType", "relateDocumentOnCopy");

            RelationProxyService = new TranslationRelationService(services.RelationService, relationType);
            SetService = new TranslationSetService(dbContext, logger, RelationProxyService);
            ValueService = new TranslationValueService(services.ContentService, logger);
            // The node service needs the relation, set and value services, so those must already
            // be built.
            NodeService = new TranslationNodeService(dbContext, logger,
                                                      RelationProxyService,
                                                      services.ContentService, services.EntityService,
                                                      services.LocalizationService,
                                                      SetService, ValueService);

            JobService = new TranslationJobService(dbContext, logger, NodeService, SetService, services.ContentService);
        }

        /// <summary>
        /// Loads the list of providers from the current App Domain
        /// </summary>
        /// <param name="logger"></param>
        private void LoadProviders(ILogger logger)
        {
            this.Providers = new Dictionary<Guid, ITranslationProvider>();

            var loadedTypes = TypeFinder.FindClassesOfType<ITranslationProvider>();
            foreach (Type type in loadedTypes)
            {
                // Each provider type needs a constructor taking this context and a logger;
                // Activator throws MissingMethodException otherwise.
                var provider = Activator.CreateInstance(type, new object[] { this, logger }) as ITranslationProvider;

                // When two providers share a Key, the first one found is kept and later ones are
                // dropped without a message.
                if (provider != null && !this.Providers.ContainsKey(provider.Key))
                {
                    this.Providers.Add(provider.Key, provider);
                }
            }

            // The dictionary is rebuilt by inserting entries in Name order, replacing the unsorted
            // one.
            this.Providers = this.Providers.OrderBy(x => x.Value.Name)
                        .ToDictionary(x => x.Key, y => y.Value);
            
        }

        /// <summary>
        /// Loads the list of value mappers from the app domain
        /// </summary>
        /// <param name="logger"></param>
        private void LoadMappers(ILogger logger)
        {
            this.ValueMappers = new Dictionary<string, IValueMapper>();

            // load the preferred mappers first
            Dictionary<string, string> prefered = new Dictionary<string, string>();

            // Reads the mapper elements under mappers/prefered; each needs both a name and an
            // alias attribute, or it is ignored.
            var preferElements = TranslateConfigHelper.GetCoreSection("mappers/prefered");

            if(preferElements != null && preferElements.HasElements)
            {
                foreach(var element in preferElements.Elements("mapper"))
                {
                    var mapperName = element.Attribute("name");
                    var editorAlias = element.Attribute("alias");
                    if(mapperName != null && editorAlias != null)
                    {
                        // Add throws if two preferred entries name the same editor alias.
                        prefered.Add(editorAlias.Value, mapperName.Value);
                    }
                }
            }

            var loadedTypes = TypeFinder.FindClassesOfType<IValueMapper>();
            foreach (Type type in loadedTypes)
            {
                // Mapper types are created through a parameterless constructor.
                var instance = Activator.CreateInstance(type) as IValueMapper;
                if (instance != null)
                {
                    foreach (var editorAlias in instance.Editors)
                    {
                        // see if we have a prefered mapper for 
                        // this editor ..                         
                        logger.Debug<TranslationValueService>("Loading: {0} {1}", () => editorAlias, () => instance.Name);

                        // With a preference of alias "Umbraco.Grid" to mapper "GridMapper", any
                        // other mapper offering that alias is skipped, so the preferred one wins
                        // whatever the load order.
                        if (prefered.ContainsKey(editorAlias) && 
                            !prefered[editorAlias].InvariantEquals(instance.Name))
                        {
                            logger.Warn<TranslationValueService>("Not loading {0} as mapper for {1} due to config settings", () => instance.Name, () => editorAlias);
                            continue;
                        }

                        // nice mx record stuff here :) get the mapper that is loaded first
                        // after this point - this could get a bit more clevrer, but I want
                        // to avoid a total load order fudge, that might break everything
                        if (!this.ValueMappers.ContainsKey(editorAlias))
                        {
                            this.ValueMappers.Add(editorAlias, instance);
                        }
                        else
                        {
                            logger.Warn<TranslationValueService>("Multiple Value Mappers for {0} found, {1} will be used, (not {2})", () => editorAlias, () => this.ValueMappers[editorAlias].Name, () => instance.Name);
                        }
                    }
                }
            }
        }


    }

}
