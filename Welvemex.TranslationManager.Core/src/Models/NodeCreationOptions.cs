/*
 * Bundles the settings for creating translation nodes: a change type, an IncludeNameChange flag, a
 * default NodeStatus and a Func<string, bool> Update that stays null unless assigned.
 */
using Newtonsoft.Json;
using System;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class NodeCreationOptions
    {
        public TranslationChangeType ChangeType { get; set; }

        public bool IncludeNameChange { get; set; }

        public NodeStatus DefaultNodeStatus { get; set; }

        public Func<string, bool> Update { get; set; }

        public NodeCreationOptions(TranslationChangeType changetType,
            bool includeNameChange,
            NodeStatus defaultStatus = NodeStatus.Open)
        {
            this.ChangeType = changetType;
            this.IncludeNameChange = includeNameChange;
            this.DefaultNodeStatus = defaultStatus;
        }

        /// <summary>
        /// Leaves DefaultNodeStatus at the enum's default value, which is not necessarily the Open
        /// used by the other constructor.
        /// </summary>
        public NodeCreationOptions()
        {
            
        }
    }

}
