/*
 * NPoco table definition for Translate_Sets_Notifications, used by MigrationSetNotifications to
 * create the table and by TranslationSetNotifyMapping to read and write rows. Because of
 * ExplicitColumns, only properties marked with Column are mapped. Id and Key come from the base
 * class.
 */
using NPoco;
using System;
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    [TableName("Translate_Sets_Notifications")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    internal class TranslationSetNotificationsDto : TranslationKeyEntityDto
    {
        [Column("setKey")]
        public Guid SetKey { get; set; }

        [Column("inherit")]
        public bool Inherit { get; set; }

        /// <summary>
        /// Pending, Submitted, Received and Approved are nullable NTEXT columns, so each can hold
        /// long text or be missing.
        /// </summary>
        [Column("pending")]
        [SpecialDbType(SpecialDbTypes.NTEXT)]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string Pending { get; set; }

        [Column("submitted")]
        [SpecialDbType(SpecialDbTypes.NTEXT)]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string Submitted { get; set; }

        [Column("received")]
        [SpecialDbType(SpecialDbTypes.NTEXT)]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string Received { get; set; }

        [Column("approved")]
        [SpecialDbType(SpecialDbTypes.NTEXT)]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string Approved { get; set; }

        [Column("notifyCreator")]
        public bool NotifyCreator { get; set; }
    }
}
