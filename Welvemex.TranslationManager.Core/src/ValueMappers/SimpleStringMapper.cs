/*
 * Handles plain text properties, whose translated form has the same shape as the original. The
 * source value is the property value converted to a string, and the target value is the translated
 * string itself. The editor aliases it handles start from a built-in list, which is extended from
 * configuration when the mapper is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class SimpleStringMapper : IValueMapper, IPropertyValueMapper
    {
        /// <summary>
        /// The friendly name of the value mapper
        /// </summary>
        public string Name => "Simple String Mapper";

        /// <summary>
        /// A list of editors (aliases) that this value mapper handles.
        /// </summary>
        public string[] Editors => _editors.ToArray();

        /// <summary>
        /// Built-in editor aliases. The constructor appends any configured ones, and Editors
        /// returns a copy of this list.
        /// </summary>
        public List<string> _editors = new List<string>
       {
          "Umbraco.Textbox",
          "Umbraco.TextArea",
          "Umbraco.Grid.textstring",
          "Umbraco.TextboxMultiple",
          "Umbraco.MarkdownEditor",
            "Styled.TextBox"
       };

        public SimpleStringMapper()
        {
            // The setting at mappers/text/text is a comma-delimited list of extra editor aliases.
            // A blank setting adds none.
            var simpleTypes = Current.Configs.Translate().GetCoreSetting("mappers/text/text", string.Empty);
            if (!string.IsNullOrWhiteSpace(simpleTypes))
            {
                _editors.AddRange(simpleTypes.ToDelimitedList(","));
            }
        }

        /// <summary>
        /// Does this string mapper cover this propertyType?
        /// </summary>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        public bool IsMapper(PropertyType propertyType)
        {
            // Alias matching ignores case.
            if (Editors.InvariantContains(propertyType.PropertyEditorAlias))
                return true;

            return false;
        }

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
            => GetSourceValue(displayName, propertyTypeAlias, string.Empty, value, culture);

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, string path, object value, CultureInfoView culture)
        {
            // Any value that converts to a string becomes a single translatable value with no
            // inner values. A failed conversion yields null.
            var result = value.TryConvertTo<string>();

            if (!result.Success)
                return null;

            return new TranslationValue(displayName, propertyTypeAlias, path)
            {
                Value = result.Result
            };
        }

        public object GetTargetValue(string propertyEditorAlias, object sourceValue, TranslationValue value, CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            // The source value and cultures are not consulted; the translated string replaces the
            // original whole.
            return value.Value;
        }

        private string ExpandMacros(string value)
        {
            return InlineMacroHandler.ExpandMacros(value, true);
        }

        private string CollapseMacros(string source, string target)
        {
            return InlineMacroHandler.CollapseMacros(source, target);
        }

    }
}
