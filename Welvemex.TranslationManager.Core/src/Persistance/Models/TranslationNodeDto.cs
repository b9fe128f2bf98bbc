using System;

using NPoco;

using Umbraco.Core.Persistence.DatabaseAnnotations;



namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    /// <summary>
    /// Dto for a single submitted document
    /// </summary>
    [TableName("Translate_Nodes")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    internal class TranslationNodeDto : TranslationKeyEntityDto
    {
        /// <summary>
        /// Key of the translation set this node was sent from.
        /// </summary>
        [Column("setKey")]
        public Guid SetKey { get; set; }

        /// <summary>
        /// Kept for existing rows; new code uses CultureName.
        /// </summary>
        [Obsolete("use cultureName")]
        [Column("cultureId")]
        public int CultureId { get; set; }

        [Column("cultureName")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string CultureName { get; set; }

        /// <summary>
        /// Id of the source node in the master site.
        /// </summary>
        [Column("masterId")]
        public int MasterNodeId { get; set; }

        /// <summary>
        /// Id of the node in the target site that receives the translation.
        /// </summary>
        [Column("targetId")]
        public int TargetNodeId { get; set; }

        [Column("status")]
        public int Status { get; set; }

        [Column("created")]
        public DateTime Created { get; set; }

        [Column("updated")]
        public DateTime Updated { get; set; }

        /// <summary>
        /// The column allows null, but the property is a non-nullable int.
        /// </summary>
        [Column("writerId")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public int WriterId { get; set; }

        /// <summary>
        /// name of the node (by default it's the name of node we sent out )
        /// </summary>
        [Column("masterNodeName")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string MasterNodeName { get; set; }

        /// <summary>
        /// name of the node when we got it back, can be used if you set set up tranlations based on the name in the target language)
        /// </summary>
        [Column("targetNodeName")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string TargetNodeName { get; set; }

        /// <summary>
        /// track if this is a dictionary item or not.
        /// </summary>
        [Column("isDictionary")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public bool IsDictionary { get; set; }

        /// <summary>
        /// track the version of this dictionary item (so we dont update translation with old stuff etc.
        /// </summary>
        [Column("contentVersion")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public int ContentVersionId { get; set; }
    }

}
