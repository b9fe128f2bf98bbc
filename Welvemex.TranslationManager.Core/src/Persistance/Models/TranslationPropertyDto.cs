using System;
using NPoco;
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    /// <summary>
    /// Dto Property, wraper around a single property with two properties (the original / and the translation )
    /// </summary>
    [TableName("Translate_Properties")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    internal class TranslationPropertyDto : TranslationEntityDto
    {
        /// <summary>
        /// node key that this property is child of.
        /// </summary>
        [Column("nodeKey")]
        [Index(IndexTypes.NonClustered, Name = "IX_property_nodeKey", ForColumns = "nodeKey")]
        public Guid NodeKey { get; set; }

        /// <summary>
        /// Alias of the property on the node.
        /// </summary>
        [Column("alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Source and target text are stored as NTEXT, so their length is not capped by the column.
        /// </summary>
        [Column("source")]
        [SpecialDbType(SpecialDbTypes.NTEXT)]
        public string Source { get; set; }

        [Column("target")]
        [SpecialDbType(SpecialDbTypes.NTEXT)]
        public string Target { get; set; }

        /// <summary>
        /// Position of the property within its node.
        /// </summary>
        [Column("sortOrder")]
        public int SortOrder { get; set; }

        [Column("group")]
        public string Group { get; set; }

    }
}
