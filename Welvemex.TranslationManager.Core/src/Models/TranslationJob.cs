/*
 * A translation job between a source and target culture, holding its nodes, timestamps, provider
 * details and owning set key. The Status setter raises StatusIsDirty whenever the new value
 * differs from the stored one, and only MakeClean, internal to this assembly, clears it, so
 * callers can tell whether Status changed since the last MakeClean.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationJob : TranslationKeyEntity
    {
        private JobStatus _status;

        public string Name { get; set; }

        public Guid SetKey { get; set; }

        public CultureInfoView SourceCulture { get; set; }

        public CultureInfoView TargetCulture { get; set; }

        public int NodeCount { get; set; }

        public List<TranslationNode> Nodes { get; set; }

        public DateTime Created { get; set; }

        public DateTime? Submitted { get; set; }

        public DateTime? Received { get; set; }

        public bool StatusIsDirty { get; private set; }

        public JobStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Example: changing A to B sets the flag; assigning B again changes nothing; going
                // back to A still leaves it true. Deserialization assigning a non-default status
                // also marks it dirty.
                if (_status != value)
                {
                    StatusIsDirty = true;
                }
                _status = value;
            }
        }

        public Guid ProviderKey { get; set; }

        public string ProviderName { get; set; }

        public string ProviderProperties { get; set; }

        public string StatusLocalName { get; set; }

        public int UserId { get; set; }

        public JobOptions Options { get; set; }

        public string GroupId { get; set; }

        internal void MakeClean()
        {
            this.StatusIsDirty = false;
        }
    }
}
