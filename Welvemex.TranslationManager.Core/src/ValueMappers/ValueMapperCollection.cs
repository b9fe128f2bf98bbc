using Welvemex.TranslationManager.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Composing;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Welvemex.TranslationManager.Core.Extensions;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// The registered mappers in order. Lookups return the first mapper that lists an editor alias,
    /// so order decides between overlapping mappers.
    /// </summary>
    public class ValueMapperCollection : BuilderCollectionBase<IValueMapper>
    {
        private readonly IProfilingLogger logger;
        public IDictionary<string, string> CustomMappings { get; private set; }

        public ValueMapperCollection(IProfilingLogger logger, IEnumerable<IValueMapper> items)
            : base(items)
        {
            this.logger = logger;
            GetCustomMappings();
        }

        /// <summary>
        /// Reads alias-to-alias overrides from configuration once, when the collection is built.
        /// Configuration changes take effect only when a new collection is created.
        /// </summary>
        private void GetCustomMappings()
        {
            // add custom mappings
            CustomMappings = Current.Configs
               .Translate()
               .GetCoreList("mappers/mappings");
        }


        /// <summary>
        /// gets a value mapper by it's implmented editor type (the constructor parameter where you say what you map)
        /// </summary>
        /// <param name="alias">string... element name (or the editor you are trying to map)</param>
        /// <returns>IValueMapper</returns>
        public IValueMapper GetMapper(string alias)
        {

            // deal with custom mappings - aliasA -> aliasB in semicolon delimited list
            // allows you to use the Mapper for aliasB (which may exist) in replace of 
            // mapper for aliasA that you don't have
            if (CustomMappings.ContainsKey(alias.ToLower()))
            {
                // Keys are looked up in lower case, so configured keys must be lower case to
                // match. If no mapper handles the mapped alias, this returns null rather than
                // falling back to the original alias.
                var mappedAlias = CustomMappings[alias.ToLower()];
                logger.Debug<ValueMapperCollection>("Custom Mapping {alias} -> {custom}", alias, mappedAlias);
                return this.FirstOrDefault(x => x.Editors.InvariantContains(mappedAlias));
            }

            var mapper = this.FirstOrDefault(x => x.Editors.InvariantContains(alias));
            logger.Debug<ValueMapperCollection>("Mapper {alias} [{result}]", alias, mapper?.Name ?? "Not found");
            return mapper;
        }

        public IValueMapper GetMapper(PropertyType propertyType) => GetMapper(propertyType.PropertyEditorAlias);

        [Obsolete("Pass in path value when mapping")]
        public TranslationValue GetMapperSource(string displayName, string editorAlias, object value, CultureInfoView culture)
        {
            var mapper = GetMapper(editorAlias);
            if (mapper == null)
                return null;

            return mapper.GetSourceValue(displayName, editorAlias, value, culture);
        }

        public TranslationValue GetMapperSource(string displayName, string editorAlias, string path, object value, CultureInfoView culture)
        {
            var mapper = GetMapper(editorAlias);
            if (mapper == null)
                return null;

            // Mappers that accept a path get it, with null turned into an empty path. Other
            // mappers are called without it.
            if (mapper is IPropertyValueMapper pM)
                return pM.GetSourceValue(displayName, editorAlias, path ?? string.Empty, value, culture);

            return mapper.GetSourceValue(displayName, editorAlias, value, culture);
        }
        public object GetMapperTarget(string editorAlias, object sourceValue, TranslationValue values, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            var mapper = GetMapper(editorAlias);
            if (mapper == null)
                return null;

            // Returns null when no mapper exists, so callers treat null as "leave the value
            // unchanged".
            return mapper.GetTargetValue(editorAlias, sourceValue, values, sourceCulture, targetCulture);
        }
    }

}
