/*
 * Maps one row of the Translate_Audit table that records an event on a job: the job, the user,
 * when it happened, what kind of event it was and a free-text comment. Because of ExplicitColumns,
 * only properties marked with Column are mapped, and Id comes from the shared base class.
 */
using System;
using NPoco;
using Umbraco.Core.Persistence.DatabaseAnnotations;
using Umbraco.Web;
using System.Web;
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    /// <summary>
    /// Auditing of Job Events
    /// </summary>
    [TableName("Translate_Audit")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    public class TranslationAuditItemDto : TranslationEntityDto
    {
        [Column("jobId")]
        public int JobId { get; set; }

        [Column("userId")]
        public int UserId { get; set; }

        [Column("username")]
        public string Username { get; set; }

        [Column("eventDate")]
        [Constraint(Default = SystemMethods.CurrentDateTime)]
        public DateTime EventDate { get; set; }

        [Column("eventType")]
        public int EventType { get; set; }

        [Column("comment")]
        [Length(2048)]
        public string Comment { get; set; }
    }
}
