/*
 * Maps one row of Translator_Users, linking a user id to a culture name. Because of
 * ExplicitColumns, only properties marked with Column are read or written, and CultureName may be
 * null in the table.
 */
using System;
using NPoco;
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Welvemex.TranslationManager.Translator.Users
{
    /// <summary>
    /// represents a user to lang Link
    /// </summary>
    [TableName("Translator_Users")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    public class LanguageUser
    {
        [Column("id")]
        [PrimaryKeyColumn]
        public int Id { get; set; }

        [Column("userId")]
        public int UserId { get; set; }

        [Column("nodeId")]
        [Obsolete("use CultureName")]
        public int LangId { get; set; }

        [Column("cultureName")]
        [NullSetting(NullSetting = NullSettings.Null)]
        public string CultureName { get; set; }
    }
}
