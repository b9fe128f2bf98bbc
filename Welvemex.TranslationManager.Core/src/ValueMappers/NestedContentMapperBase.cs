/*
 * Shared helpers for mappers built on nested content items. One helper turns a single item's JSON
 * object into a TranslationValue; the other writes a translated TranslationValue back into such an
 * object. Both walk the content type's composition properties in SortOrder. Each property present
 * in the item is handed to ValueMapperFactory under its data type's editor alias. Inner values are
 * keyed by property alias, and that is the key GetTargetTranslationValue reads back.
 */
using System;
using System.Linq;
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public abstract class NestedContentMapperBase : BaseValueMapper
    {
        public NestedContentMapperBase(IContentService contentService, IDataTypeService dataTypeService,
            IContentTypeService contentTypeService, ILogger logger) :
            base(contentService, dataTypeService, contentTypeService, logger)
        { }


        /// <summary>
        /// Updates item in place and returns the same object. A property is left unchanged if it is
        /// absent from the item, has no translation or no data type, or if its mapper returns null.
        /// Unlike NestedContentMapper, this method has no fallback lookup by position.
        /// </summary>
        protected JObject GetTargetTranslationValue(TranslationValue value, IContentType contentType, JObject item, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            foreach (var prop in contentType.CompositionPropertyTypes.OrderBy(x => x.SortOrder))
            {
                if (item.ContainsKey(prop.Alias))
                {
                    var propValue = item[prop.Alias];

                    var tValue = value.GetInnerValue(prop.Alias);
                    if (tValue != null)
                    {
                        var dataType = dataTypeService.GetDataType(prop.DataTypeId);
                        if (dataType != null)
                        {
                            var editorTranslated = (string)ValueMapperFactory.GetMapperTarget(
                                dataType.EditorAlias,
                                propValue.ToString(), tValue,
                                    sourceCulture,
                                    targetCulture);

                            if (editorTranslated != null)
                                item[prop.Alias] = editorTranslated.GetSafeEscapedJson();
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Delegates with an empty path, so property paths start from the property alias alone.
        /// </summary>
        [Obsolete("Should pass path")]
        protected TranslationValue GetSourceTranslationItem(string displayName, IContentType contentType, JObject item, CultureInfoView culture)
            => GetSourceTranslationItem(displayName, string.Empty, contentType, item, culture);


        protected TranslationValue GetSourceTranslationItem(string displayName, string path, IContentType contentType, JObject item, CultureInfoView culture)
        {
            var t = new TranslationValue(displayName, contentType.Alias, path);

            var i = 0;
            foreach (var prop in contentType.CompositionPropertyTypes.OrderBy(x => x.SortOrder))
            {
                // i counts every property in sort order, whether or not the item has it, and
                // becomes the inner value's SortOrder.
                i++;
                if (item.ContainsKey(prop.Alias))
                {
                    var propValue = item[prop.Alias];
                    var dataType = dataTypeService.GetDataType(prop.DataTypeId);
                    if (dataType != null)
                    {
                        var pType = dataType.EditorAlias;

                        // Names are the item's display name plus the property name, so "Slides
                        // [1]" becomes "Slides [1] Title".
                        var pName = displayName + " " + prop.Name;

                        if (propValue != null)
                        {
                            // The item path is used as given; only the property alias is appended
                            // for each property.
                            var tValue = ValueMapperFactory.GetMapperSource(pName, pType, path.AppendPath(prop.Alias), propValue, culture);
                            if (tValue != null)
                            {
                                tValue.SortOrder = i;
                                t.InnerValues.Add(prop.Alias, tValue);
                            }
                        }
                    }
                }
            }

            return t;
        }
    }
}
