/*
 * Maps an Umbraco grid property, stored as JSON sections of rows, areas and controls, to a
 * translation tree and back. The grid configuration resolves each control's editor alias to
 * "Umbraco.Grid." plus the editor's view name, and the factory mapper registered for that alias
 * handles the control value. GetSourceValue builds grid, row and control values, keying rows by
 * row id and controls by alias and per-row count. GetTargetValue walks the same JSON, finds each
 * control's translation with those keys, replaces the control value and serialises the grid. Keys
 * only match when both passes skip and count controls the same way, so both call GetControlKey
 * before any mapper or translation lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Configuration.Grid;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Web;
using Welvemex.TranslationManager.Core.Extensions;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.ValueMappers
{
    public class GridValueMapper : BaseValueMapper, IValueMapper, IPropertyValueMapper
    {
        /// <summary>
        /// Grid editor configuration, read once in the constructor and used to resolve both the
        /// aliases and the display names of controls.
        /// </summary>
        private readonly IGridConfig _gridConfig;
        public string Name => "Grid Mapper";
        public override string[] Editors => new string[] { "Umbraco.Grid" }; 

        public GridValueMapper(IContentService contentService, IDataTypeService dataTypeService, IContentTypeService contentTypeService, ILogger logger)
            : base(contentService, dataTypeService, contentTypeService, logger)
        {
            _gridConfig = Current.Configs.Grids();
        }

        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, object value, CultureInfoView culture)
            => GetSourceValue(displayName, propertyTypeAlias, string.Empty, value, culture);

        /// <summary>
        /// Returns null for values that are not strings, are blank or are not JSON, and also when
        /// no row ended up with a translatable control.
        /// </summary>
        public TranslationValue GetSourceValue(string displayName, string propertyTypeAlias, string path, object value, CultureInfoView culture)
        {
            var att = value.TryConvertTo<string>();
            if (!att.Success) return null;

            var gridValue = att.Result;

            if (gridValue.IsNullOrWhiteSpace()) return null;
            if (!gridValue.DetectIsJson()) return null;

            var grid = JsonConvert.DeserializeObject<GridModel>(gridValue);

            // had issues with control name duplicate.
            var gridRootPath = path.AppendPath("grid");
            var gridTranslationValue = new TranslationValue(displayName, propertyTypeAlias, gridRootPath);
            // rowCount is a running sort order across the whole grid and rises for every row and
            // every control, skipped ones included. A first row with two controls takes 1, its
            // controls take 2 and 3, and the next row takes 4.
            var rowCount = 0;

            foreach (var section in grid.sections)
            {
                foreach (var row in section.rows)
                {
                    rowCount++;

                    var rowNamePath = gridRootPath.AppendPath("row");
                    // Every row shares the path grid/row; rows are told apart by their keys in the
                    // grid value, not by path.
                    var rowTranslationValue = new TranslationValue("Grid.Row", "", rowNamePath, rowCount);

                    // some stuff is returned with same alias can be multiple dropdowns/translation tabs in gridrow. 
                    // so we want to count each time we get one..
                    var controlCounters = new Dictionary<string, int>();

                    foreach (var area in row.areas)
                    {
                        foreach (var control in area.controls)
                        {
                            rowCount++;

                            // Controls whose editor is not in the grid configuration get no alias
                            // and are skipped before a key is taken, exactly as in GetTargetValue.
                            var gridAlias = GetGridAlias(control.editor.alias);
                            if (string.IsNullOrWhiteSpace(gridAlias))
                            {
                                continue;
                            }

                            // The key is taken before checking for a mapper, so a control with no
                            // mapper still uses up its number and later controls with the same
                            // alias keep the numbers GetTargetValue will compute.
                            var controlKey = GetControlKey(controlCounters, gridAlias);

                            var mapper = ValueMapperFactory.GetMapper(gridAlias);
                            if (mapper != null)
                            {
                                var controlName = GetControlName(displayName, control.editor.alias);

                                // The child path drops the "Umbraco.Grid." part of the alias,
                                // giving paths such as grid/row/rte.
                                var controlTranslationValue = ValueMapperFactory.GetMapperSource(
                                    controlName,
                                    gridAlias,
                                    rowNamePath.AppendPath(gridAlias.Trim("Umbraco.Grid.")),
                                    control.value,
                                    culture);

                                if (controlTranslationValue != null)
                                {
                                    controlTranslationValue.SortOrder = rowCount;
                                    rowTranslationValue.InnerValues.Add(controlKey, controlTranslationValue);
                                }
                            }
                        }
                    }

                    // need to check that the row has controls that will translate
                    if (rowTranslationValue.HasChildValues())
                    {
                        // Rows are keyed by the grid's own row id, so GetTargetValue can find them
                        // again without relying on position.
                        gridTranslationValue.InnerValues.Add(row.id, rowTranslationValue);
                    }

                }
            }

            // check we've got rows... 
            if (gridTranslationValue.HasChildValues())
            {
                return gridTranslationValue;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetSourceValue, returns an empty string for null, blank or non-JSON input, and
        /// gives back input it cannot convert unchanged.
        /// </summary>
        public object GetTargetValue(string propertyTypeAlias, object sourceValue, 
            TranslationValue value, 
            CultureInfoView sourceCulture, CultureInfoView targetCulture)
        {
            if (sourceValue == null)
                return string.Empty;

            // check we can convert it first
            var att = sourceValue.TryConvertTo<string>();
            if (!att.Success)
                return sourceValue;

            var gridValue = att.Result;

            if (gridValue.IsNullOrWhiteSpace()) return string.Empty;
            if (!gridValue.DetectIsJson()) return string.Empty;

            logger.Debug<GridValueMapper>("Grid Json {json}", gridValue);

            // Logs the whole incoming translation tree, but only when debug logging is enabled.
            DebugTranslationValue("grid", value, 0);

            var grid = JsonConvert.DeserializeObject<GridModel>(gridValue);

            foreach (var section in grid.sections)
            {
                foreach (var row in section.rows)
                {
                    // Rows with no translation, such as rows that had nothing translatable when
                    // the source was read, are left as they are.
                    var rowTranslation = value.GetInnerValue(row.id);
                    if (rowTranslation == null)
                    {
                        logger.Debug<GridValueMapper>("No translation value for row id {rowId}", row.id);
                        continue;
                    }

                    // Counters are rebuilt for each row, as in GetSourceValue, so
                    // "Umbraco.Grid.rte_1" in one row is a different entry from the same key in
                    // another row.
                    var controlCounters = new Dictionary<string, int>();

                    foreach (var area in row.areas)
                    {
                        foreach (var control in area.controls)
                        {
                            var gridAlias = GetGridAlias(control.editor.alias);
                            if (string.IsNullOrWhiteSpace(gridAlias))
                            {
                                logger.Debug<GridValueMapper>("No Grid alias for {editorAlias}", control.editor.alias);
                                continue;
                            }

                            var controlKey = GetControlKey(controlCounters, gridAlias);

                            var controlTranslation = rowTranslation.GetInnerValue(controlKey);
                            if (controlTranslation == null)
                            {
                                logger.Debug<GridValueMapper>("No translation value for {rowId} {controlKey}", row.id, controlKey);
                                continue;
                            }

                            var mapper = ValueMapperFactory.GetMapper(gridAlias);
                            if (mapper != null)
                            {
                                // The child mapper receives the control's current value and the
                                // stored translation, and its result is treated as a string.
                                var mapped = mapper.GetTargetValue(gridAlias, control.value, controlTranslation, sourceCulture, targetCulture);

                                if (mapped != null)
                                {
                                    // JSON results are parsed into tokens so they serialise as
                                    // nested objects rather than quoted strings.
                                    if (((string)mapped).DetectIsJson())
                                    {
                                        control.value = JToken.Parse((string)mapped);
                                    }
                                    else
                                    {
                                        control.value = mapped;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Extension data on rows, areas, controls and editors keeps unmodelled properties
            // through the round trip. GridModel and GridSection have no such field, so their
            // extra properties are dropped.
            return JsonConvert.SerializeObject(grid, Formatting.Indented);
        }

        /// <summary>
        ///  get the grid editor alias - from the editor config.
        /// </summary>
        private string GetGridAlias(string controlEditorAlias)
        {
            // Returns an empty string for a blank alias or one absent from the configuration, and
            // both callers treat that as "skip this control".
            if (string.IsNullOrWhiteSpace(controlEditorAlias)) return string.Empty;

            // first find is bad, as multiple might have the same view..
            var editorConfig = _gridConfig.EditorsConfig.Editors.Where(x => x.Alias == controlEditorAlias).SingleOrDefault();
            if (editorConfig == null) return string.Empty;

            // The result depends on the editor's view path, not its alias: an editor whose view
            // ends in rte.html resolves to "Umbraco.Grid.rte", one of the aliases
            // HtmlDocumentMapper registers for.
            var viewName = GetGridViewName(editorConfig.View);

            logger.Debug<GridValueMapper>("Grid Alias: {alias}", "Umbraco.Grid." + viewName);

            // toString is bad - as it causes things to all be the same
            return "Umbraco.Grid." + viewName;
        }

        /// <summary>
        ///  get the control name (we use the tab name for the translation name
        /// so that it shows up nice in the UI, with just the one small pencil next to it) 
        /// </summary>
        private string GetControlName(string gridName, string alias)
        {
            var editorConfig = _gridConfig.EditorsConfig.Editors.Where(x => x.Alias == alias).SingleOrDefault();
            if (editorConfig != null)
            {
                // Gives names such as "<grid display name> <editor name>"; an alias missing from
                // the configuration leaves just the grid name.
                return gridName + " " + editorConfig.Name;
            }

            return gridName;
        }
       
        /// <summary>
        ///  get's the constol key, we use the number in the control name - to stop duplicates. 
        /// </summary>
        private string GetControlKey(Dictionary<string, int> controlCounters, string gridAlias)
        {
            // Counts start at 1 for each alias, so two rte controls in one row give
            // "Umbraco.Grid.rte_1" and "Umbraco.Grid.rte_2". The dictionary belongs to the caller,
            // which creates one per row.
            if (controlCounters.ContainsKey(gridAlias))
            {
                controlCounters[gridAlias] = controlCounters[gridAlias] + 1;
            }
            else
            {
                controlCounters.Add(gridAlias, 1);
            }

            return $"{gridAlias}_{controlCounters[gridAlias]}";
        }

        /// <summary>
        ///  get the view name of a grid editor from its view path.
        /// </summary>
        private string GetGridViewName(string view)
        {
            // Both the check and the index ignore case.
            if (view.InvariantContains(pluginFolder))
            {
                // For a view under the plugin folder, the name is the folder right after it:
                // "/App_Plugins/MyEditor/editor.html" gives "MyEditor". A view file sitting
                // directly in the plugin folder has no further slash and falls through to the next
                // rule.
                var index = view.IndexOf(pluginFolder, StringComparison.InvariantCultureIgnoreCase);
                if (index > -1)
                {
                    var fileName = view.Substring(index + pluginFolder.Length);
                    if (fileName.IndexOf("/") > -1)
                    {
                        fileName = fileName.Substring(0, fileName.IndexOf("/"));
                        return fileName;
                    }
                }
            }

            // some editors save out just the path of the editor? 
            if (view.IndexOf('/') != -1)
            {
                // like this 
                // html/rte.html

                var viewName = view.Substring(view.LastIndexOf('/') + 1);

                // and may be html/bandwidth.ascx - so remove the last few chars first

                if (viewName.IndexOf('.') != -1)
                {
                    // Otherwise the last path segment up to its first dot is used, so
                    // "views/propertyeditors/grid/editors/media.html" becomes "media" and
                    // "html/bandwidth.ascx" becomes "bandwidth".
                    viewName = viewName.Substring(0, viewName.IndexOf('.'));
                }

                return viewName;
            }

            // A view with no slash at all, such as a bare name, is used as it stands.
            return view;
        }
        
        /// <summary>
        /// Logs each node with its depth and a slash-joined key path, recursing through
        /// InnerValues.
        /// </summary>
        private void DebugTranslationValue(string key, TranslationValue value, int level)
        {
            // guard
            if (!logger.IsEnabled<GridValueMapper>(LogLevel.Debug)) return;

            logger.Debug<GridValueMapper>("{level} [{key}] {Alias} - {value}", level, key, value.EditorAlias, value.Value ?? "Blank");
            if (value.HasChildValues())
            {
                foreach (var child in value.InnerValues)
                {
                    DebugTranslationValue(key + "/" + child.Key, child.Value, level + 1);
                }
            }
        }
        
        /// <summary>
        /// Resolved through UriUtility.ToAbsolute, so it includes the application's virtual path
        /// when the site runs below the root.
        /// </summary>
        private static string pluginFolder = UriUtility.ToAbsolute("/App_Plugins/");
    }

    /// <summary>
    /// Shapes the stored grid JSON is read into and written back from.
    /// </summary>
    public class GridModel
    {
        public string name { get; set; }
        public List<GridSection> sections { get; set; }
    }

    public class GridSection
    {
        public int grid { get; set; }
        public List<GridRow> rows { get; set; }
    }

    public class GridRow
    {
        public string label { get; set; }
        public string name { get; set; }
        public bool hasConfig { get; set; }
        /// <summary>
        /// Row id, used as the key of each row's translation value.
        /// </summary>
        public string id { get; set; }

        public List<GridArea> areas { get; set; }

        [JsonExtensionData()]
        public IDictionary<string, JToken> additionalData { get; set; }
    }

    public class GridArea
    {
        public int grid { get; set; }
        public bool hasConfig { get; set; }
        public List<GridControls> controls { get; set; }

        [JsonExtensionData()]
        public IDictionary<string, JToken> additionalData { get; set; }
    }

    public class GridControls
    {
        /// <summary>
        /// Holds whatever the control stored, a string or a JSON token, and GetTargetValue replaces
        /// it with the mapped result.
        /// </summary>
        public object value { get; set; }
        public GridEditor editor { get; set; }
        public bool active { get; set; }

        [JsonExtensionData()]
        public IDictionary<string, JToken> additionalData { get; set; }
    }

    public class GridEditor
    {
        public string alias { get; set; }

        [JsonExtensionData()]
        public IDictionary<string, JToken> additionalData { get; set; }
    }
}
