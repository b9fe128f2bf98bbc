/*
 * Rewrites links inside a Block List value. It walks the content and settings block arrays and
 * pairs each target block with the source block at the same index. Each pair goes to the
 * nested-property processing in the base class. Block document types are found from each block's
 * content type key, and the block object itself holds the properties, so the base class updates
 * the target block in place. Once both sides parse, the whole target JSON is re-serialized as
 * indented text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    using Core.Models;
    using Core.Extensions;
    using Umbraco.Core.Models;

    public class BlockListLinkMapper : LinkMapperNestedBase, ILinkMapper
    {
        private readonly IContentTypeService contentTypeService;
        private readonly string docTypeKeyAlias = "contentTypeKey";

        /// <summary>
        /// Both block arrays are handled the same way, and an array present on only one side is
        /// skipped.
        /// </summary>
        private readonly string[] contentBlocks = new string[] { "contentData", "settingsData" };

        public BlockListLinkMapper(IContentTypeService contentTypeService, IDataTypeService dataTypeService, LinkResolver linkResolver) :
            base(dataTypeService, linkResolver)
        {
            this.contentTypeService = contentTypeService;
        }

        public string Name => "Block List Eidtor Link Mapper";

        public string[] Editors => new string[] { "Umbraco.BlockList" };

        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {

            if (set == null || sourceValue == null || targetValue == null)
                return targetValue;

            var target = targetValue.GetJsonValue();
            var source = sourceValue.GetJsonValue();
            
            if (target == null || source == null)
                return targetValue;

            foreach (var block in this.contentBlocks)
            {
                if (target.ContainsKey(block) && source.ContainsKey(block))
                {
                    var targetContentBlocks = target.Value<JArray>(block);
                    var sourceContentBlocks = source.Value<JArray>(block);

                    // Blocks are paired by position; target blocks past the end of the source
                    // have no source block and are left as they are.
                    for (int i = 0; i < targetContentBlocks.Count && i < sourceContentBlocks.Count; i++)
                    {
                        var sourceItem = sourceContentBlocks[i] as JObject;
                        var targetItem = targetContentBlocks[i] as JObject;
                        if (sourceItem != null && targetItem != null)
                        {
                            // A null result means the document types could not be found or differ,
                            // so the target block stays as it is.
                            var result = this.ProcessLinkValue(sourceItem, targetItem, set, targetSiteId);
                            if (result != null)
                                targetContentBlocks[i] = result;
                        }
                    }
                }
            }
            // Returns text, not a JObject, even when no block changed.
            return JsonConvert.SerializeObject(target, Formatting.Indented);
        }

        protected override JObject GetJsonObject(JObject item)
        {
            return item;
        }

        protected override IContentType GetDocType(JObject item)
        {
            // Looks the document type up by the key stored under contentTypeKey in each block.
            return JsonBlockExtensions.GetDocTypeByKey(this.contentTypeService, item, this.docTypeKeyAlias);
        }
    }
}
