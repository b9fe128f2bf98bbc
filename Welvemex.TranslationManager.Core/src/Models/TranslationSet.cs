/*
 * Defines a translation set: a master node and culture, the target sites with their cultures,
 * flags for copying, node-name translation, automatic sending and approval, property and doc-type
 * filters, and a provider key. TranslationSetSite and SiteUpdateValues are smaller site records,
 * each keeping an obsolete int CultureId beside the CultureName that replaces it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationSet : TranslationKeyEntity
    {
        public string Name { get; set; }

        public int MasterId { get; set; }

        /// <summary>
        /// Held as a CultureInfoView, so converting back goes through ToCultureInfo and uses Name
        /// alone.
        /// </summary>
        public CultureInfoView Culture { get; set; }
        public List<TranslationSetSite> Sites { get; set; }

        public bool CopyOnCreate { get; set; }
        public bool TranslateNodeName { get; set; }
        public bool AutoSend { get; set; }
        public bool AutoApprove { get; set; }

        public string Properties { get; set; }
        public bool UseRegExProperties { get; set; }

        [Obsolete("Not required in v8?")]
        public string MultiLingualProperties { get; set; }

        public string IgnoreDocTypes { get; set; }


        public Guid ProviderKey { get; set; }
        
        public SiteUpdateValues[] MasterSite { get; set; }

        public List<SiteUpdateValues> SiteIds { get; set; }
    }

    /// <summary>
    /// A site attached to a set, with its culture stored both as a plain name and as a full
    /// CultureInfoView.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationSetSite
    {
        public int Id { get; set; }

        [Obsolete("use CultureName")]
        public int CultureId { get; set; }
        public string CultureName { get; set; }

        public CultureInfoView Culture { get; set; }
    }

    /// <summary>
    ///  sites we want to sync items with.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class SiteUpdateValues
    {
        public int Id { get; set; }

        [Obsolete("use CultureName")]
        public int CultureId { get; set; }
        public string CultureName { get; set; }
    }
}
