/*
 * Extends the id base class with a Guid Key column that the database defaults to a new Guid.
 */
using System;
using NPoco;
using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    public class TranslationKeyEntityDto : TranslationEntityDto
    {
        [Column("key")]
        [Constraint(Default = SystemMethods.NewGuid)]
        public Guid Key { get; set; }
    }
}
