/*
 * Maps one row of the Translate_Jobs table: the job's name, source and target cultures,
 * timestamps, status, provider settings, owning set, translator, user and options. It inherits an
 * integer Id and a Guid Key from its base classes. Because of ExplicitColumns, only properties
 * marked with Column are read or written.
 */
using NPoco;
using System;
using Umbraco.Core.Persistence.DatabaseAnnotations;


namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    /// <summary>
    /// dto class for job entries in the database.
    /// </summary>

    [TableName("Translate_Jobs")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    internal class TranslationJobDto : TranslationKeyEntityDto
    {
        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Still mapped, so the old integer culture column is read and written alongside the name
        /// column below; the same holds for TargetCultureId.
        /// </summary>
        [Obsolete("use SourceCultureName")]
        [Column("sourceCultureId")]
        public int SourceCultureId { get; set; }

        [Obsolete("use TargetCultureName")]
        [Column("targetCultureId")]
        public int TargetCultureId { get; set; }

        [Column("sourceCultureName")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string SourceCultureName { get; set; }

        [Column("targetCultureName")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string TargetCultureName { get; set; }

        [Column("created")]
        [Constraint(Default = SystemMethods.CurrentDateTime)]
        public DateTime Created { get; set; }

        /// <summary>
        /// Nullable, so an unset time is stored as NULL rather than as a fixed date; Received and
        /// Accepted work the same way.
        /// </summary>
        [Column("submitted")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public DateTime? Submitted { get; set; }

        /// <summary>
        /// The string is the column name the table uses. Renaming the property is harmless, but
        /// changing this string breaks the mapping to existing rows.
        /// </summary>
        [Column("recevied")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public DateTime? Received { get; set; }

        [Column("accepted")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public DateTime? Accepted { get; set; }

        /// <summary>
        /// The table definition gives this column a default of 0.
        /// </summary>
        [Column("status")]
        [Constraint(Default = "0")]
        public int Status { get; set; }

        [Column("providerKey")]
        public Guid ProviderKey { get; set; }

        [Column("providerName")]
        public string ProviderName { get; set; }

        /// <summary>
        /// The column definition caps the provider settings text at 2048 characters.
        /// </summary>
        [Column("providerProps")]
        [Length(2048)]
        public string ProviderProperties { get; set; }

        [Column("setKey")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public Guid SetKey { get; set; }

        [Column("translator")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string Translator { get; set; }

        [Column("userId")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public int UserId { get; set; }

        [Column("options")]
        [Length(2048)]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string Options { get; set; }

        [Column("groupId")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string GroupId { get; set; }
    }
}
