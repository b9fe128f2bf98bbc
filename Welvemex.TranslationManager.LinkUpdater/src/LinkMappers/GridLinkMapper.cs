/*
 * Rewrites links in a grid value by deserializing source and target into GridModel trees and
 * walking sections, rows, areas and controls by index. A level is only descended when source and
 * target have the same count there, and a control is only touched when both sides use the same
 * editor alias. The grid editor configuration turns each matching control's editor alias into a
 * mapper name. The mapper that LinkMapperFactory returns for that name rewrites the control's
 * value. Once section counts match, the target is re-serialized as indented JSON whether or not
 * any control changed.
 */
using System.Linq;
using Welvemex.TranslationManager.Core.ValueMappers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Umbraco.Core.Composing;
using Umbraco.Core.Configuration.Grid;


namespace Welvemex.TranslationManager.LinkUpdater.LinkMappers
{
    using Core.Models;

    public class GridLinkMapper : LinkMapperBase, ILinkMapper
    {
        private readonly IGridConfig _gridConfig;
        /// <summary>
        /// A lower-case marker used to find plugin-hosted editor views, matched against a
        /// lower-cased copy of the view path.
        /// </summary>
        private const string pluginFolder = "/app_plugins/";

        public GridLinkMapper(LinkResolver linkResolver) : base(linkResolver)
        {
            // The grid editor configuration is read once, when the mapper is built, and used by
            // every later alias lookup.
            this._gridConfig = Current.Configs.Grids();
        }

        public string Name => "Grid Link Mapper";

        public string[] Editors => new string[] { "Umbraco.Grid" };

        public object UpdateLinkValues(TranslationSet set, int targetSiteId, object sourceValue, object targetValue)
        {
            if (set == null || sourceValue == null || targetValue == null)
                return targetValue;

            // these can be large, so only convert when we are sure they need to be.
            var targetAttempt = targetValue.TryConvertTo<string>();
            if (!targetAttempt.Success)
                return targetValue;

            var sourceAttempt = sourceValue.TryConvertTo<string>();
            if (!sourceAttempt.Success)
                return targetValue;

            if (!targetAttempt.Result.DetectIsJson() || !sourceAttempt.Result.DetectIsJson())
                return targetValue;

            var targetJson = JsonConvert.DeserializeObject<GridModel>(targetAttempt.Result);
            var sourceJson = JsonConvert.DeserializeObject<GridModel>(sourceAttempt.Result);

           // if it's a different structure, we are buggered.
           if (targetJson.sections.Count != sourceJson.sections.Count )
               return targetValue;

           // iterate the sections 
           for(int i = 0 ; i < targetJson.sections.Count; i++)
           {
               // if the sections have a different number of rows, we are buggered 
               if(sourceJson.sections[i].rows.Count == targetJson.sections[i].rows.Count)
               {
                   // for each row by index (we can also probably use the row name)
                   for(int x = 0; x < targetJson.sections[i].rows.Count;x++)
                   {
                       // A row with a different number of areas is skipped, but later rows are
                       // still tried.
                       if(sourceJson.sections[i].rows[x].areas.Count == targetJson.sections[i].rows[x].areas.Count)
                       {
                           for(int a = 0; a < targetJson.sections[i].rows[x].areas.Count; a++)
                           {
                               // Controls are paired by position, so an area whose control counts
                               // differ is left entirely as it is.
                               if(sourceJson.sections[i].rows[x].areas[a].controls.Count == targetJson.sections[i].rows[x].areas[a].controls.Count)
                               {
                                   for(int c = 0 ; c < targetJson.sections[i].rows[x].areas[a].controls.Count; c++)
                                   {
                                       var targetControl = targetJson.sections[i].rows[x].areas[a].controls[c];
                                       var sourceControl = sourceJson.sections[i].rows[x].areas[a].controls[c];

                                       // Controls with different editors are skipped, because one
                                       // mapper is given both values.
                                       if(targetControl.editor.alias == sourceControl.editor.alias)
                                       {
                                            // Null when no configured grid editor has this alias,
                                            // and the control is then left alone.
                                            var alias = this.GetGridAlias(targetControl.editor.alias);
                                            if(alias != null)
                                            {
                                                var mapper = LinkMapperFactory.GetMapper(alias);
                                                if (mapper != null)
                                                {
                                                    // The nested mapper's result is taken as text; a mapper
                                                    // may hand back the control's own JSON value unchanged.
                                                    var newValue = mapper.UpdateLinkValues(set, targetSiteId, sourceControl.value, targetControl.value)?.ToString();
                                                    // JSON text is parsed back into a token so the
                                                    // control stores structured data rather than a
                                                    // quoted string; other text, such as an ID list, is
                                                    // stored as it is.
                                                    if (newValue.DetectIsJson())
                                                    {
                                                        targetControl.value = JToken.Parse(newValue);
                                                    }
                                                    else
                                                    {
                                                        targetControl.value = newValue;
                                                    }
                                                }
                                            }
                                       }
                                   }
                               }
                           }
                       }
                   }
               }
           }

            return JsonConvert.SerializeObject(targetJson, Formatting.Indented);
        }
        
        /// <summary>
        /// Builds "Umbraco.Grid." followed by the view name of the configured editor with this
        /// alias. SingleOrDefault throws if two configured editors share the alias.
        /// </summary>
        private string GetGridAlias(string controlEditorAlias)
        {
            var editors = _gridConfig.EditorsConfig.Editors;
            //find a GridEditor with the alias
            var gridEditor = editors.SingleOrDefault(x => x.Alias == controlEditorAlias);
            if (gridEditor == null)
                return null;

            var viewName = GetGridViewName(gridEditor.View);

            return "Umbraco.Grid." + viewName;
        }

        /// <summary>
        /// Reduces an editor view path to a short name. For example,
        /// /App_Plugins/MyEditor/views/editor.html gives MyEditor, the folder right after the
        /// plugin folder. The path views/propertyeditors/grid/editors/rte.html gives rte, the last
        /// segment without its extension. A bare textstring is returned unchanged.
        /// </summary>
        private string GetGridViewName(string view)
        {
            // render the editor
            if (view.InvariantContains(pluginFolder))
            {
                var atIndex = view.ToLower().IndexOf(pluginFolder);
                if (atIndex > -1)
                {
                    // Cuts the original path just past the marker, at an index found in the
                    // lower-cased copy.
                    var subVal = view.Substring(atIndex + pluginFolder.Length);

                    // find the next /
                    if (subVal.IndexOf("/") > -1)
                    {
                        subVal = subVal.Substring(0, subVal.IndexOf("/"));

                        return subVal;
                    }
                }
            }

            // Reached when the view is outside the plugin folder, or inside it with no further
            // slash after the folder name.
            if (view.IndexOf('/') != -1)
            {
                // go get the name from the path 
                var text = view.Substring(view.LastIndexOf('/') + 1);
                if (text.IndexOf('.') != -1)
                {
                    text = text.Substring(0, text.IndexOf('.'));
                }

                return text;
            }

            return view;
        }
    }
}
