/*
 * Maps Stacked Content property values with the inner-content item handling inherited from
 * InnerContentMapper, adding only its display name and editor alias.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Welvemex.TranslationManager.Core.Models;

using Umbraco.Core;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// Stacked Content Mapper (https://our.umbraco.com/packages/backoffice-extensions/stacked-content/)
    /// </summary>
    public class StackedContentMapper : InnerContentMapper, IValueMapper
    {
        public string Name
        {
            get
            {
                return "Stacked Content";
            }
        }

        public override string[] Editors
        {
            get
            {
                // Only the Our.Umbraco.StackedContent editor alias is declared.
                return new string[] { "Our.Umbraco.StackedContent" };
            }
        }
    }
}
