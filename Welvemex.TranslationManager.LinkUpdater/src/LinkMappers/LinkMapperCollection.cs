/*
 * Holds the registered link mappers and picks one for a property editor alias. A configured
 * redirect table, read once in the constructor, is checked first. The alias, or its redirect
 * target, is then matched case-insensitively against each mapper's Editors list. UpdateLinks
 * passes the values to the chosen mapper. The builder class registers mappers for lazy creation.
 */
using System.Collections.Generic;
using System.Linq;
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Welvemex.TranslationManager.Core;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    public class LinkMapperCollection : BuilderCollectionBase<ILinkMapper>
    {
        private readonly IProfilingLogger logger;
        public IDictionary<string,string> CustomMappings { get; private set; }

        public LinkMapperCollection(IProfilingLogger logger, IEnumerable<ILinkMapper> items)
            : base(items)
        {
            this.logger = logger;

            GetCustomMappings();
        }

        /// <summary>
        /// Called only from the constructor, so each collection instance keeps the table it read
        /// then.
        /// </summary>
        private void GetCustomMappings()
        {
            CustomMappings = Current.Configs.Translate().GetCoreList("mappers/mappings");
        }

        public ILinkMapper GetMapper(string alias)
        {
            // The alias is lowercased before lookup, so table keys only match if stored lowercase;
            // for example, "Umbraco.TinyMCE" is looked up as "umbraco.tinymce". When a redirect
            // exists but no mapper lists its target, null is returned without falling back to the
            // original alias.
            if (CustomMappings.ContainsKey(alias.ToLower()))
            {
                // redirect the map we are using
                string mappedAlias = CustomMappings[alias.ToLower()];
                logger.Debug<LinkMapperCollection>("Custom Mapping {alias} -> {custom}", alias, mappedAlias);
                return this.FirstOrDefault(x => x.Editors.InvariantContains(mappedAlias));
            }

            return this.FirstOrDefault(x => x.Editors.InvariantContains(alias));
        }

        
        /// <summary>
        /// Returns null rather than the target value when no mapper handles the alias, so callers
        /// must tell "no mapper" apart from a mapper's result.
        /// </summary>
        public object UpdateLinks(string alias, TranslationSet set, int targetSiteId, object source, object target)
        {
            var mapper = GetMapper(alias);
            if (mapper == null) return null;

            logger.Debug<LinkMapperCollection>("Updating links {alias}", alias);

            return mapper.UpdateLinkValues(set, targetSiteId, source, target);
        }
    }

    public class LinkMapperCollectionBuilder : LazyCollectionBuilderBase<LinkMapperCollectionBuilder, LinkMapperCollection, ILinkMapper>
    {
        protected override LinkMapperCollectionBuilder This => this;
    }
}
