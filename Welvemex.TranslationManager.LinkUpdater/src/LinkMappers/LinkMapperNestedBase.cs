/*
 * Gives block-style mappers one way to rewrite links held in the properties of an embedded
 * document type. Subclasses supply how to find an item's document type and which object holds its
 * property values. ProcessLinkValue checks that source and target share a document type.
 * ProcessProperties then sends each property value to the mapper registered for its data type's
 * editor.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Umbraco.Core;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    using Core.Models;
    using Core.Extensions;
    using Umbraco.Core.Models;

    public abstract class LinkMapperNestedBase : LinkMapperBase
    {
        protected readonly IDataTypeService dataTypeService;

        protected abstract IContentType GetDocType(JObject item);
        protected abstract JObject GetJsonObject(JObject item);

        public LinkMapperNestedBase(IDataTypeService dataTypeService, LinkResolver linkResolver) : base(linkResolver)
        {
            this.dataTypeService = dataTypeService;
        }

        protected JObject ProcessProperties(IEnumerable<PropertyType> propertyTypes, JObject source, JObject target, TranslationSet set, int targetSiteId)
        {
            foreach (var propertyType in propertyTypes)
            {
                var targetToken = target[propertyType.Alias];
                if (targetToken == null)
                    continue;

                var dataType = this.dataTypeService.GetDataType(propertyType.DataTypeId);
                if (dataType == null)
                    continue;

                var linkMapper = LinkMapperFactory.GetMapper(dataType.EditorAlias);
                if (linkMapper == null)
                    continue;


                // The source token is null when the source item lacks this property.
                var updatedValue = linkMapper.UpdateLinkValues(set, targetSiteId, source[propertyType.Alias], targetToken).TryConvertTo<string>();
                if (updatedValue.Success)
                    target[propertyType.Alias] = updatedValue.Result.GetSafeEscapedJson();

            }

            return target;
        }

        protected JObject ProcessLinkValue(JObject source, JObject target, TranslationSet set, int targetSiteId)
        {
            var sourceDocType = this.GetDocType(source);
            var targetDocType = this.GetDocType(target);

            if (sourceDocType == null || targetDocType == null)
                return null;

            // can't process (possible) as things are different.
            if (sourceDocType.Id != targetDocType.Id)
                return null;

            var itemSource = GetJsonObject(source);
            var itemTarget = this.GetJsonObject(target);

            // Uses the target document type's composition property types, so properties inherited
            // from compositions are covered too.
            return this.ProcessProperties(targetDocType.CompositionPropertyTypes, itemSource, itemTarget, set, targetSiteId);

        }

    }
}
