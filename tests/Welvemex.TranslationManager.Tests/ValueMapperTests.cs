/*
 * Boots the site in process and runs a round trip through each property editor's value mapper. The
 * stored value becomes a tree of TranslationValue items for en-US, every "Quick" in the tree
 * becomes "Rapide", and the mapper writes the tree back for fr-FR. A case passes when the result
 * holds every expected fragment and no "Quick" is left. xUnit builds a new instance per test, so
 * each test boots its own site copy and stops it in Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Umbraco.Core.Composing;
using UmbracoHost;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.ValueMappers;
using Xunit;

namespace Welvemex.TranslationManager.Tests
{
    public class ValueMapperTests : IDisposable
    {
        /// <summary>
        /// The copied folder is changed before Site.Boot, so the site starts with the renamed view.
        /// </summary>
        private readonly Site site = Site.Boot(FeatureView(SiteFolder.Copy()));

        /// <summary>The feature editor's view, in its plugin folder, under a file name of its own.</summary>
        private static string FeatureView(string folder)
        {
            // Replaces doctypegrideditor.html with feature.html in the grid editors config.
            var config = Path.Combine(folder, "config", "grid.editors.config.js");
            File.WriteAllText(config, File.ReadAllText(config).Replace("doctypegrideditor.html", "feature.html"));
            return folder;
        }

        /// <summary>
        /// Four controls, each with a "Quick" text the round trip must translate: a textstring
        /// headline, rich text, a media caption, and the heading inside a feature doc-type control.
        /// </summary>
        private const string Grid = @"{""sections"":[{""grid"":12,""rows"":[{""id"":""r1"",""name"":""Row"",""areas"":[{""grid"":12,""controls"":[
            {""value"":""Quick title"",""editor"":{""alias"":""headline"",""view"":""textstring""}},
            {""value"":""<p>Quick text</p>"",""editor"":{""alias"":""rte""}},
            {""value"":{""udi"":""umb://media/1"",""caption"":""Quick picture""},""editor"":{""alias"":""media""}},
            {""value"":{""id"":""d1"",""dtgeContentTypeAlias"":""feature"",""value"":{""heading"":""Quick feature""}},""editor"":{""alias"":""feature""}}]}]}]}]}";

        /// <summary>
        /// In the TinyMCE case the link and the macro survive while only the text changes. The
        /// macro fragment stops before "/&gt;", since Contains needs only a prefix.
        /// </summary>
        [Theory]
        [InlineData("Umbraco.Textbox", "Quick start", "Rapide start")]
        [InlineData("Umbraco.TinyMCE", "<p>Quick <a href=\"/{localLink:umb://document/1}\">link</a></p><?UMBRACO_MACRO macroAlias=\"form\" />",
            "<p>Rapide <a href=\"/{localLink:umb://document/1}\">link</a></p><?UMBRACO_MACRO macroAlias=\"form\"")]
        [InlineData("Umbraco.NestedContent", "[{\"key\":\"k1\",\"ncContentTypeAlias\":\"feature\",\"heading\":\"Quick\",\"text\":\"<p>Quick</p>\"}]",
            "\"heading\":\"Rapide\"", "<p>Rapide</p>")]
        [InlineData("Umbraco.MultiUrlPicker", "[{\"name\":\"Quick link\",\"udi\":\"umb://document/1\"}]", "\"name\":\"Rapide link\"", "umb://document/1")]
        [InlineData("Umbraco.RelatedLinks", "[{\"caption\":\"Quick link\",\"link\":\"1\",\"isInternal\":true}]", "\"caption\":\"Rapide link\"", "\"isInternal\":true")]
        [InlineData("Umbraco.Grid", Grid, "\"view\":\"textstring\"", "Rapide title", "<p>Rapide text</p>", "Rapide picture", "Rapide feature")]
        public void EachEditorIsMappedToTranslationValuesAndBack(string editor, string stored, params string[] expected)
        {
            var mappers = Current.Factory.GetInstance<ValueMapperCollection>();
            var english = CultureInfo.GetCultureInfo("en-US").ToCultureInfoView();
            var french = CultureInfo.GetCultureInfo("fr-FR").ToCultureInfoView();

            var values = mappers.GetMapperSource("Field", editor, "field", stored, english);
            Translate(values);
            // The original stored value is passed again with the translated tree and both
            // cultures.
            var target = (string)mappers.GetMapperTarget(editor, stored, values, english, french);

            // Spaces after colons are removed, so the JSON fragments match however the mapper
            // formats its output.
            target = target.Replace(": ", ":");
            Assert.True(expected.All(target.Contains) && !target.Contains("Quick"), target);
        }

        private static void Translate(TranslationValue value)
        {
            // The recursion reaches every nested level, such as grid controls and nested content
            // items.
            if (value.Value != null) value.Value = value.Value.Replace("Quick", "Rapide");
            foreach (var inner in value.InnerValues.Values) Translate(inner);
        }

        public void Dispose() => site.Stop();
    }
}
