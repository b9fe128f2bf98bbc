using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// Shared services for mappers, and the editor match that most of them use.
    /// </summary>
    public abstract class BaseValueMapper
    {
        protected readonly IContentService contentService;
        protected readonly IDataTypeService dataTypeService;
        protected readonly IContentTypeService contentTypeService;
        protected readonly ILogger logger;

        protected BaseValueMapper(IContentService contentService, IDataTypeService dataTypeService, IContentTypeService contentTypeService, ILogger logger)
        {
            this.contentService = contentService;
            this.dataTypeService = dataTypeService;
            this.contentTypeService = contentTypeService;
            this.logger = logger;
        }

        /// <summary>
        /// A list of editors (aliases) that this value mapper handles.
        /// </summary>
        public abstract string[] Editors { get; }

        /// <summary>
        /// The property type's editor alias is compared ignoring case.
        /// </summary>
        public virtual bool IsMapper(PropertyType propertyType)
            => Editors.InvariantContains(propertyType.PropertyEditorAlias);

        /// <summary>
        /// The value as a string, or null when it is null or can't be converted.
        /// </summary>
        protected string GetStringValue(object value)
        {
            if (value == null) return null;

            var attempt = value.TryConvertTo<string>();
            return attempt.Success ? attempt.Result : null;
        }
    }
}
