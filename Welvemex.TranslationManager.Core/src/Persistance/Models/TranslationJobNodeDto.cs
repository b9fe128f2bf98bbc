/*
 * Maps a row of Translate_Job_Nodes that links a job id to a node id. The unique index on nodeId
 * lets each node appear in at most one row, so inserting a node that is already linked fails.
 */
using System;

using NPoco;

using Umbraco.Core.Persistence.DatabaseAnnotations;

namespace Welvemex.TranslationManager.Core.Persistance.Models
{
    /// <summary>
    /// Dto for Job Nodes
    /// </summary>
    [TableName("Translate_Job_Nodes")]
    [PrimaryKey("id")]
    [ExplicitColumns]
    public class TranslationJobNodeDto : TranslationEntityDto
    {
        [Column("jobId")]
        [Index(IndexTypes.NonClustered, Name = "IX_TranslateJobNodes_Pairs", ForColumns = "jobId,nodeId")]
        public int JobId { get; set; }

        [Column("nodeId")]
        [Index(IndexTypes.UniqueNonClustered, Name = "IX_TranslateJobNodes_Nodes", ForColumns = "nodeId")]
        public int NodeId { get; set; }
    }
}
