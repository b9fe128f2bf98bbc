using NPoco;
using System;
using System.Linq;

using Umbraco.Core.Persistence.DatabaseAnnotations;


namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    /// <summary>
    /// Translation Set data table 
    /// </summary>
    [TableName("Translate_Sets")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    internal class TranslationSetDto : TranslationKeyEntityDto
    {
        /// <summary>
        /// A translation set links one master node to the sites that receive its translations.
        /// </summary>
        [Column("name")]
        public string Name { get; set; }

        // id of master node to send out translations.
        [Column("master")]
        public int MasterId { get; set; }

        /// <summary>
        /// Kept for existing rows; new code uses CultureName.
        /// </summary>
        [Obsolete("use CultureName")]
        [Column("cultureId")]
        public int CultureId { get; set; }

        [Column("cultureName")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string CultureName { get; set; }

        /// <summary>
        /// ids of sites below master to translate 
        /// </summary>
        [Column("sites")]
        [SpecialDbType(SpecialDbTypes.NTEXT)]
        public string Sites { get; set; }

        /// <summary>
        /// copys missing nodes into the site on creation
        /// </summary>
        [Column("copyOnCreate")]
        public bool CopyOnCreate { get; set; }

        /// <summary>
        /// should we copy the names of the nodes over. 
        /// </summary>
        [Column("includeNodeName")]
        public bool TranslateNodeName { get; set; }

        /// <summary>
        /// comma delimited list of properties to extract from each node.
        /// </summary>
        [Column("properties")]
        public string Properties { get; set; }

        /// <summary>
        /// These columns were added as nullable, so existing rows may have no value in them.
        /// </summary>
        [Column("multiProperties")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string MultiLingualProperties { get; set; }

        /// <summary>
        /// Key of the translation provider used for jobs created from this set.
        /// </summary>
        [Column("providerKey")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public Guid ProviderKey { get; set; }

        /// <summary>
        /// The bool and Guid properties in this set are non-nullable, although their columns allow
        /// null.
        /// </summary>
        [Column("autoSend")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public bool AutoSend { get; set; }

        [Column("ignoreDocTypes")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string IgnoreDocTypes { get; set; }

        [Column("autoApprove")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public bool AutoApprove { get; set; }

        /// <summary>
        /// When true, the listed properties are matched as regular expressions rather than exact
        /// aliases.
        /// </summary>
        [Column("regExProperties")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public bool UseRegExProperties { get; set; }
    }
}
