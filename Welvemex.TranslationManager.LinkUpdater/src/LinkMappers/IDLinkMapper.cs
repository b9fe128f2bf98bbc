/*
 * Rewrites a comma-separated list of numeric content IDs so each ID points at its counterpart in
 * the target site. It works from the source value alone and ignores the target value.
 */
using System.Collections.Generic;
using System.Linq;

using Umbraco.Core;

namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    using Core.Models;

    public class IDLinkMapper : LinkMapperBase, ILinkMapper
    {
        public IDLinkMapper(LinkResolver linkResolver) : base(linkResolver)
        {
        }

        public string Name => "ID Link Mapper";

        public string[] Editors => new string[] { "Legacy.Pickers?" };

        public bool ReplaceFromSource => true;

        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {
            if (set == null || sourceValue == null)
                return sourceValue;

            var sourceIds = sourceValue.TryConvertTo<string>();
            if (sourceIds.Success == false)
                return sourceValue;

            var ids = sourceIds.Result.Split(new char[] { ',' },
                System.StringSplitOptions.RemoveEmptyEntries).ToList();

            var updatedIds = new List<int>();

            var linkResolver = this.GetLinkResolver();

            foreach (var id in ids)
            {
                // Entries that are not integers are dropped, so 1053,abc,1060 becomes two IDs. An
                // ID with no counterpart stays the same, because ResolveLink returns it unchanged.
                if(int.TryParse(id,out var icontentId))
                {
                    updatedIds.Add(linkResolver.ResolveLink(set, targetSiteId, icontentId));
                }
            }

            return string.Join(",", updatedIds);
        }
    }
}
