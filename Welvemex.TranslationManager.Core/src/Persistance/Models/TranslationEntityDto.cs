/*
 * Base class for the DTOs, giving each row an integer id primary key column.
 */
using NPoco;
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    public class TranslationEntityDto
    {
        [Column("id")]
        [PrimaryKeyColumn]
        public int Id { get; set; }
    }
}
