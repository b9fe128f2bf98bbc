/*
 * Rewrites stored translation property values into the nested TranslationValue JSON shape, then
 * re-runs pending translations through the node service. Up calls UpdateArchivedValues first and
 * UpdatePendingValues second inside one try block, so an exception in the first skips the second
 * and is only logged, never rethrown. Archived rows are converted in place: each JSON array
 * element becomes a child value, nested under container values that FindTranslationParent builds
 * from its colon-separated AdditionalSettings path. Pending rows are grouped per translation node
 * and passed with their property aliases to NodeService.UpdateTranslationNode. The class carries
 * no Migration attribute.
 */
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence;

namespace Welvemex.TranslationManager.Core.Persistance.Migrations.OneOneZero
{
    public class MigrateTranslationValues
    {
        /// <summary>
        /// Supplies the database for both update passes, and each pass wraps Context.Database in
        /// its own using block.
        /// </summary>
        public readonly DatabaseContext Context;
        public readonly ILogger Logger;

        public MigrateTranslationValues(DatabaseContext dbContext, ILogger logger)
        {
            Context = dbContext;
            Logger = logger;
        }

        public void Up()
        {
            try
            {
                UpdateArchivedValues();
                UpdatePendingValues();
            }
            catch(Exception ex)
            {
                Logger.Error<MigrateTranslationValues>("Data Migration Failed:", ex);
            }
        }

        public void Down()
        {
        }

        /// <summary>
        /// Collects, per translation node, the aliases of pending properties (Status 0 with Source
        /// matching '[%'). It then calls UpdateTranslationNode once for each node whose master,
        /// target, set and target site can all be resolved. A node that fails any of these lookups
        /// is skipped without a log entry.
        /// </summary>
        public void UpdatePendingValues()
        {
            LogHelper.Info<MigrateTranslationValues>("Migrating And Pending Translations");
            string sql = "SELECT Nodes.Id as Id, props.Id as propertyId, masterID, targetId, alias, props.Source " + 
                " FROM TRANSLATE_PROPERTIES as Props " +
                " INNER JOIN TRANSLATE_NODES as nodes ON nodes.[Key] = props.NodeKey " +
                " WHERE Status = 0 AND Source LIKE '[%' ORDER BY Nodes.Id";

            string delSql = "DELETE FROM TRANSLATE_PROPERTIES WHERE Id = @Id";

            using(var _db = Context.Database)
            {
                var items = _db.Fetch<PendingItem>(sql);
                if (!items.Any()) return;

                // A lastId of 0 means no group is open yet. Rows arrive ordered by node Id, so
                // consecutive rows with the same Id form one group. For example, rows (5, title),
                // (5, body), (7, title) yield node 5 with [title, body] and node 7 with [title].
                int lastId = 0;
                var Nodes = new List<NewPendingItem>();
                var newItem = new NewPendingItem();

                foreach (var item in items)
                {
                    if (item.Id != lastId)
                    {
                        // A change of Id closes the previous group before the next one starts. The
                        // very first row has no open group to close, and the debug line here only
                        // logs.
                        if (lastId != 0)
                        {
                            Nodes.Add(newItem);

                            Logger.Debug<MigrateTranslationValues>("SQL: {0} [{1}]", () => delSql, () => item.propertyId);
                        }
                        
                        newItem = new NewPendingItem();

                        lastId = item.Id;
                        newItem.Id = item.Id;
                        newItem.MasterId = item.MasterId;
                        newItem.TargetId = item.TargetId;
                        newItem.properties = new List<string>();
                    }


                    newItem.properties.Add(item.alias);
                }

                // The last group is never closed inside the loop, so it is added here.
                if (lastId != 0)
                {
                    Nodes.Add(newItem);
                }

                // migrate the data into the new properties. 
                if (Nodes.Any())
                {
                    var nodeService = TranslationManagerContext.Current.NodeService;
                    var setService = TranslationManagerContext.Current.SetService;
                    // Master and target are loaded through Umbraco's content service. The null
                    // check below skips any node whose master or target is not found.
                    var cs = Umbraco.Core.ApplicationContext.Current.Services.ContentService;

                    foreach (var item in Nodes)
                    {
                        var node = nodeService.GetById(item.Id);
                        var master = cs.GetById(item.MasterId);
                        var target = cs.GetById(item.TargetId);

                        if (master != null && target != null)
                        {
                            var set = setService.GetByKey(node.SetKey);
                            // The target site is resolved from the set and the target's content
                            // path. Without both the set and the target site, the node is not
                            // updated.
                            var targetSite = setService.GetTargetSite(set, target.Path);

                            if (set != null && targetSite != null)
                            {
                                // we can then update. 
                                Logger.Info<MigrateTranslationValues>("Update: {0} {1} {2} {3} ({4}) properties", () => set.Name, () => node.Id, () => master.Name, () => target.Name, () => item.properties.Count);

                                nodeService.UpdateTranslationNode(set, node, master, target, targetSite, item.properties, false, set.TranslateNodeName);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Holds one row per pending property. Several rows share an Id when a node has more than
        /// one pending property.
        /// </summary>
        private class PendingItem
        {
            public int Id { get; set; }
            public int propertyId { get; set; }
            public int MasterId { get; set; }
            public int TargetId { get; set; }
            public string alias { get; set; }
        }

        /// <summary>
        /// Holds one entry per translation node, with every pending property alias found for it.
        /// </summary>
        private class NewPendingItem
        {
            public int Id { get; set; }
            public int MasterId { get; set; }
            public int TargetId { get; set; }
            public List<string> properties { get; set; }
        }

        /// <summary>
        /// Converts Source and Target for every property that belongs to a node in a job with
        /// status 20 or higher. A row is rewritten only when both values convert to non-empty JSON;
        /// otherwise it stays as stored. Each update runs in its own transaction, so rows that were
        /// already updated keep their new values if a later row throws.
        /// </summary>
        public void UpdateArchivedValues()
        {
            LogHelper.Debug<MigrateTranslationValues>("Migrating Any archived Jobs");

            string archivedSql = @"SELECT Id, Source, Target FROM TRANSLATE_PROPERTIES WHERE NodeKey IN (
   SELECT[key] FROM TRANSLATE_NODES WHERE ID in (
   SELECT NodeId FROM TRANSLATE_JOB_NODES WHERE JobId in (
       SELECT Id FROM TRANSLATE_JOBS WHERE STATUS >= 20
		)
	))";

            using (var _db = Context.Database)
            {
                var values = _db.Fetch<SourceTarget>(archivedSql);
                if (!values.Any()) return;

                LogHelper.Info<MigrateTranslationValues>("Found: {0} potential archived properties to update", () => values.Count);

                foreach (var value in values)
                {
                    string source = ConvertTranslationValue(value.Source);
                    string target = ConvertTranslationValue(value.Target);

                    if(!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(target))
                    {
                        using (var transaction = _db.GetTransaction())
                        {
                            const string updateString = @"UPDATE TRANSLATE_PROPERTIES SET Source = @Source, Target = @Target WHERE ID = @Id";
                            Logger.Debug<MigrateTranslationValues>("Updating : {0}", () => value.Id);
                           
                            _db.Execute(updateString,
                                        new
                                        {
                                            Id = value.Id,
                                            Source = source,
                                            Target = target
                                        });
                           
                            transaction.Complete();
                        }
                    }
                }
            }
        }

        private class SourceTarget
        {
            public int Id { get; set; }
            public string Source { get; set; }
            public string Target { get; set; }
        }

        /// <summary>
        /// Turns a legacy JSON array string into a serialized TranslationValue tree rooted at an
        /// "Archived Value" node. It returns an empty string when the input is not bracketed as an
        /// array or cannot be parsed, which tells the caller to leave the row alone. Elements get
        /// positions 1, 2, 3 in array order and are stored under fresh Guid keys, so two runs over
        /// the same input produce different keys.
        /// </summary>
        private string ConvertTranslationValue(string valueString)
        {
            if (!IsJsonArray(valueString)) return string.Empty;

            try
            {
                var jsonValue = JsonConvert.DeserializeObject<JArray>(valueString);

                var newValue = new TranslationValue("Archived Value", "Archived", 0);
                int position = 0;

                foreach (var jsonItem in jsonValue)
                {
                    // adding support for V7 explode output. 
                    position++;

                    string editorAlias = jsonItem.Value<string>("EditorAlias");
                    string editorValue = jsonItem.Value<string>("Value");
                    bool htmlControl = jsonItem.Value<bool>("HtmlControl");
                    bool translated = jsonItem.Value<bool>("Translated");
                    string additionalSettings = jsonItem.Value<string>("AdditionalSettings");

                    // Without AdditionalSettings, the element sits directly under the root. With
                    // "grid:row1" it lands under root, then grid, then row1; those containers are
                    // created on first use and reused by later elements with the same path.
                    var parent = newValue;

                    if (!string.IsNullOrWhiteSpace(additionalSettings))
                    {
                        var bits = additionalSettings.ToDelimitedList(":");
                        if (bits.Count > 0)
                        {
                            parent = FindTranslationParent(bits, newValue);
                        }
                    }

                    TranslationValue supportV7 = new TranslationValue(editorAlias, editorAlias, position)
                    {
                        Value = editorValue,
                        HtmlControl = htmlControl,
                        Translated = translated
                    };

                    parent.InnerValues.Add(Guid.NewGuid().ToString(), supportV7);
                }

                return JsonConvert.SerializeObject(newValue);
            }
            catch (Exception ex)
            {
                LogHelper.Warn<MigrateTranslationValues>("Unable to read in existing translation value: {0}",
                                       () => ex.Message);
                return string.Empty;
            }
        }


        /// <summary>
        /// Walks bits one segment at a time from parent, following an existing child with that key
        /// or adding a new "Container" value, and returns the value for the last segment. It needs
        /// at least one segment, which the caller ensures by checking Count &gt; 0. For [a, b] on
        /// an empty root it creates a, then b inside a, and returns b; a later call with [a, c]
        /// reuses a and adds c.
        /// </summary>
        private TranslationValue FindTranslationParent(IList<string> bits, TranslationValue parent)
        {
            if (parent.InnerValues.ContainsKey(bits[0]))
            {
                if (bits.Count > 1)
                {
                    return FindTranslationParent(bits.Skip(1).ToList(), parent.InnerValues[bits[0]]);
                }
                else
                {
                    return parent.InnerValues[bits[0]];
                }

            }

            var child = new TranslationValue("Container", "Container", 0);
            parent.InnerValues.Add(bits[0], child);

            if (bits.Count > 1)
            {
                return FindTranslationParent(bits.Skip(1).ToList(), child);
            }
            else {
                return child;
            }

        }

        /// <summary>
        /// Checks only the first and last characters after trimming, so " [1,2] " passes while
        /// "{...}" or plain text fails. Whether the array is well formed is left to the JSON parse.
        /// </summary>
        private bool IsJsonArray(string value)
        {
            value = value.Trim();
            return (value.StartsWith("[") & value.EndsWith("]"));
        }
    }
}
