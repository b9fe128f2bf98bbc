/*
 * Translates the JSON value of an Archetype property by handing each fieldset property to the
 * mapper for that property's own editor. GetSourceValue and GetTargetValue walk the fieldsets and
 * their properties in the same order and build the same positional key for each, so a translated
 * inner value finds its way back to the property it came from. The stored JSON does not name the
 * inner editors, so both methods ask LoadArchetypeConfig for a property-alias to editor-alias map
 * per fieldset. That map is built from the data type prevalues and cached in _configs for the life
 * of the mapper instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Umbraco.Core;
using Umbraco.Core.Models;

using Archetype.Models;

using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// Map Archetype Properties
    /// 
    /// Archetype doesn't really store the datatypes as part of the json store 
    /// so we have to do all sorts of lookups to figure out of 
    /// which editor was in the part that we need to translate
    /// </summary>
    public class ArchetypeMapper : BaseValueMapper, IValueMapper
    {
        public string Name
        {
            get
            {
                return "Archetype";
            }
        }

        /// <summary>
        /// The single property editor alias this mapper declares it handles.
        /// </summary>
        public override string[] Editors
        {
            get
            {
                return new string[] { 
                    "Imulus.Archetype" 
                };
            }
        }

        /// <summary>
        /// Cache from fieldset alias to a map of property alias to inner property editor alias,
        /// filled by LoadArchetypeConfig and shared by both mapping directions. It is keyed only by
        /// fieldset alias, so fieldsets with the same alias in different Archetype data types share
        /// one entry.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> _configs;
        public ArchetypeMapper()
        {
            _configs = new Dictionary<string, Dictionary<string, string>>();
        }

        public TranslationValue GetSourceValue(string displayName, string propertyEditorAlias, object value, CultureInfoView culture)
        {
            // A value that cannot be read as a string, or is blank, yields null, so no translation
            // value is produced for the property.
            Attempt<string> valueResult = value.TryConvertTo<string>();
            if (!valueResult.Success)
                return null;

            string inputValue = valueResult.Result;
            if (inputValue.IsNullOrWhiteSpace())
                return null;

            var content = JsonConvert.DeserializeObject<ArchetypeModel>(inputValue);

            TranslationValue archetypeValue = new TranslationValue(displayName, propertyEditorAlias);

            // Positions are 1-based and count every fieldset, including ones whose config is
            // empty, so the key follows the order of the JSON.
            int fieldsetPosition = 0;
            _logger.Debug<ArchetypeModel>("Processing: {0} fieldsets", () => content.Fieldsets.Count());
            foreach (var fieldSet in content.Fieldsets)
            {
                fieldsetPosition++;

                var editorAliases = LoadArchetypeConfig(propertyEditorAlias, fieldSet.Alias);

                // A fieldset with no known editor map contributes nothing, and its properties are
                // not examined at all.
                if (editorAliases.Any())
                {
                    _logger.Debug<ArchetypeMapper>("Processing: {0} with {1} aliases", () => fieldSet.Alias, () => editorAliases.Count());
                    foreach (var alias in editorAliases)
                    {
                        _logger.Debug<ArchetypeModel>("--- {0} {1}", () => alias.Key, () => alias.Value);
                    }

                    // Counts every property in the fieldset, mapped or not, so GetTargetValue,
                    // which counts the same way, arrives at the same key.
                    int propertyPosition = 0;
                    _logger.Debug<ArchetypeModel>("Processing: {0} properties", () => fieldSet.Properties.Count());
                    foreach (var property in fieldSet.Properties)
                    {
                        _logger.Debug<ArchetypeModel>("Property: {0}", () => property.Alias);
                        propertyPosition++;

                        // Example: the third property of the second fieldset, whose Id is g, gives
                        // the key "2_g_3".
                        var propertyKey = string.Format("{0}_{1}_{2}",
                                fieldsetPosition, fieldSet.Id, propertyPosition);

                        if (editorAliases.ContainsKey(property.Alias))
                        {
                            var innerEditorAlias = editorAliases[property.Alias];

                            // Readable label for the inner value, e.g. "Body [3] text" for display
                            // name Body and property alias text.
                            var innerKey = string.Format("{0} [{1}] {2}", displayName, propertyPosition, property.Alias);

                            // A null result from the inner editor's mapping leaves the property
                            // out of InnerValues.
                            var propValue = ValueMapperFactory.GetMapperSource(innerEditorAlias, innerKey, property.Value, culture);
                            if (propValue != null)
                            {
                                // SortOrder holds only the position within the fieldset; the
                                // fieldset position lives in the key.
                                propValue.SortOrder = propertyPosition;
                                archetypeValue.InnerValues.Add(propertyKey, propValue);
                            }
                        }
                    }
                }
            }

            // The outer value is returned even when no inner values were added.
            return archetypeValue;
        }


        public object GetTargetValue(string propertyEditorAlias, object sourceValue, TranslationValue value, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            // With no source value, no translation to apply, or a source that cannot be read as a
            // string, the original value is returned unchanged.
            if (sourceValue == null)
                return sourceValue;

            if (value == null)
                return sourceValue;

            var attemptSource = sourceValue.TryConvertTo<string>();
            if (!attemptSource.Success)
                return sourceValue;

            var archetypeModel = JsonConvert.DeserializeObject<ArchetypeModel>(attemptSource.Result);

            // Walks the fieldsets exactly as GetSourceValue does, so the rebuilt keys match those
            // stored when the source was read.
            int fieldsetPosition = 0;
            foreach (var fieldset in archetypeModel.Fieldsets)
            {
                fieldsetPosition++;
                var editorAliases = LoadArchetypeConfig(propertyEditorAlias, fieldset.Alias);

                var propertyPosition = 0;

                if (editorAliases.Any())
                {
                    foreach (var property in fieldset.Properties)
                    {
                        propertyPosition++;

                        var propertyKey = string.Format("{0}_{1}_{2}",
                                            fieldsetPosition, fieldset.Id, propertyPosition);

                        // you would think we could use the property.Alias here!! 
                        var innerValue = value.GetInnerValue(propertyKey);
                        if (innerValue == null)
                        {
                            // Falls back to a shorter key without the fieldset position,
                            // "{fieldset Id}_{property position}". If neither key exists, the
                            // property keeps its source value.
                            innerValue = value.GetInnerValue(string.Format("{0}_{1}", fieldset.Id, propertyPosition));
                            if (innerValue == null)
                            {
                                continue;
                            }
                        }

                        // The inner mapper is chosen by the alias map, not by the key, so a
                        // property whose alias is missing from the map is left as is.
                        if (editorAliases.ContainsKey(property.Alias))
                        {
                            var outputProperty = ValueMapperFactory.GetMapperTarget(
                                editorAliases[property.Alias],
                                property.Value,
                                innerValue,
                                sourceCulture,
                                targetCulture);

                            // A null result from the inner mapper keeps the source text rather
                            // than blanking the property.
                            if (outputProperty != null)
                                property.Value = outputProperty;
                        }
                    }
                }
            }

            // The edited model is serialized in its persistence format and parsed back, so the
            // result is a JToken, not a string.
            return Newtonsoft.Json.Linq.JToken.Parse(archetypeModel.SerializeForPersistence());
        }

        /// <summary>
        /// Returns the property-alias to editor-alias map for one fieldset alias. On a cache miss
        /// it loads every data type that uses propertyEditorAlias and caches maps for all the
        /// fieldsets they define, so later lookups for any of those fieldsets hit _configs. A
        /// fieldset alias found in none of them gets a fresh empty dictionary that is not cached,
        /// so each such call repeats the lookups.
        /// </summary>
        private IDictionary<string,string> LoadArchetypeConfig(string propertyEditorAlias, string fieldAlias)
        {
            if (_configs.ContainsKey(fieldAlias))
                return _configs[fieldAlias];


            _logger.Debug<ArchetypeMapper>("Loading Archtype Config: {0}", () => propertyEditorAlias);
            var dataTypes = _dataTypeService.GetDataTypeDefinitionByPropertyEditorAlias(propertyEditorAlias);
            if (dataTypes == null || !dataTypes.Any())
                return new Dictionary<string,string>();

            foreach (var dataType in dataTypes)
            {
                var prevalues = _dataTypeService.GetPreValuesCollectionByDataTypeId(dataType.Id);
                if (prevalues == null)
                    continue;

                // Data types without an archetypeConfig prevalue are skipped.
                if (prevalues.PreValuesAsDictionary["archetypeConfig"] == null)
                    continue;

                var archetypeConfig = JsonConvert.DeserializeObject<ArchetypePreValue>(prevalues.PreValuesAsDictionary["archetypeConfig"].Value);

                foreach (var fieldset in archetypeConfig.Fieldsets)
                {
                    var config = new Dictionary<string, string>();

                    // When a fieldset alias already has a map, from the cache or from an earlier
                    // data type in this loop, its properties are merged into that same dictionary
                    // instead of replacing it.
                    if (_configs.ContainsKey(fieldset.Alias))
                    {
                        _logger.Warn<ArchetypeMapper>("Fieldset Clash , two or more fieldsets contain the same data, this may cause translation issues");
                        config = _configs[fieldset.Alias];
                    }

                    _logger.Debug<ArchetypeMapper>("Loading: {0}", () => fieldset.Alias);

                    foreach (ArchetypePreValueProperty property in fieldset.Properties)
                    {
                        var preValueDataType = _dataTypeService.GetDataTypeDefinitionById(property.DataTypeGuid);
                        // Properties whose data type cannot be found are skipped, so they get no
                        // editor alias and are never translated.
                        if (preValueDataType == null)
                        {
                            continue;
                        }

                        // The first editor alias seen for a property alias wins; a later,
                        // different one only logs a warning.
                        if (!config.ContainsKey(property.Alias))
                        {
                            _logger.Debug<ArchetypeMapper>("Loading: {0} {1} {2}",
                                () => fieldset.Alias,
                                () => property.Alias,
                                () => preValueDataType.PropertyEditorAlias);
                            config.Add(property.Alias, preValueDataType.PropertyEditorAlias);
                        }
                        else
                        {
                            if (!config[property.Alias].InvariantEquals(preValueDataType.PropertyEditorAlias))
                            {
                                _logger.Warn<ArchetypeMapper>("Two configured property aliases share the same name but diffrent datatypes - this will likely cause translation issues {0} {1}",
                                    () => fieldset.Alias,
                                    () => property.Alias);
                            }
                        }
                    }

                    // write back to config. 
                    this._configs[fieldset.Alias] = config;
                }
            }

            // Checked again because the loop above may just have added the requested alias.
            if (_configs.ContainsKey(fieldAlias))
                return _configs[fieldAlias];

            return new Dictionary<string, string>();
        }
    }
}
