/*
 * One content node within a translation: its set, culture, master and target node ids, names and
 * paths, status and timestamps, plus property groups built up through AddProperty. Both
 * AddProperty overloads create Groups on first use and then hand the property to the group list's
 * AddProperty extension; the first builds the property from a group name, alias and source and
 * target values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationNode : TranslationKeyEntity
    {
        public Guid SetKey { get; set; }

        public CultureInfoView Culture { get; set; }

        public int MasterNodeId { get; set; }

        public int TargetNodeId { get; set; }

        public NodeStatus Status { get; set; }

        public DateTime Created { get; set; }

        public DateTime Updated { get; set; }
        public string MasterNodeName { get; set; }
        public string TargetNodeName { get; set; }
        public string MasterNodePath { get; set; }
        public string TargetNodePath { get; set; }

        public bool IsDictionary { get; set; }

        public int ContentVersionId { get; set; }

        public List<TranslationPropertyGroup> Groups { get; set; }

        /// <summary>
        /// add a property by alias with its source and target values
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="alias"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public void AddProperty(string groupName, string alias, TranslationValue source, TranslationValue target)
        {
            if (Groups == null)
            {
                Groups = new List<TranslationPropertyGroup>();
            }

            // NodeKey is copied from Key at call time, so Key must be set before adding
            // properties; SortOrder is left at 0.
            var property = new TranslationProperty()
            {
                NodeKey = this.Key,
                Group = groupName,
                Alias = alias,
                Source = source,
                Target = target
            };


            Groups.AddProperty(property);
        }

        /// <summary>
        /// This overload leaves NodeKey as the caller set it, so it must already match this node's
        /// Key.
        /// </summary>
        public void AddProperty(TranslationProperty property)
        {
            if (Groups == null)
            {
                Groups = new List<TranslationPropertyGroup>();
            }

            Groups.AddProperty(property);
        }
        public bool HasOpenSiblings { get; set; }

        public string TargetNodePermissions { get; set; }
    }
}
