using System;
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    /// <summary>
    /// Static entry point for code that cannot take the collection through its constructor, such as
    /// mappers that call other mappers for nested values. Each call resolves the collection from
    /// Current.Factory.
    /// </summary>
    public static class ValueMapperFactory
    {
        /// <summary>
        /// gets a value mapper based on the editor alias
        /// </summary>
        /// <param name="editorAlias"></param>
        /// <returns></returns>
        public static IValueMapper GetMapper(string editorAlias)
        {
            return Current.Factory.GetInstance<ValueMapperCollection>()
                .GetMapper(editorAlias);
        }

        /// <summary>
        /// maps the source value
        /// </summary>
        /// <param name="editorAlias"></param>
        /// <param name="displayName"></param>
        /// <param name="value"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        [Obsolete("Pass path value into mapping process")]
        public static TranslationValue GetMapperSource(string editorAlias, string displayName ,object value, CultureInfoView culture)
        {
            // Forwards an empty path, so items mapped this way are not placed under any parent
            // path.
            return Current.Factory.GetInstance<ValueMapperCollection>()
                    .GetMapperSource(displayName, editorAlias, string.Empty, value, culture);
        }

        public static TranslationValue GetMapperSource(string displayName, string editorAlias, string path, object value, CultureInfoView culture)
            => Current.Factory.GetInstance<ValueMapperCollection>()
                .GetMapperSource(displayName, editorAlias, path, value, culture);

        /// <summary>
        /// maps a source value to a target one its representation
        /// is different
        /// </summary>
        /// <param name="editorAlias"></param>
        /// <param name="source"></param>
        /// <param name="values"></param>
        /// <param name="sourceCulture"></param>
        /// <param name="targetCulture"></param>
        /// <returns></returns>
        public static object GetMapperTarget(string editorAlias, object source, TranslationValue values, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            return Current.Factory.GetInstance<ValueMapperCollection>()
                .GetMapperTarget(editorAlias, source, values, sourceCulture, targetCulture);
        }
    }
}
