/*
 * Records one event against a job: job and user ids, the username, when it happened, its
 * TranslationEventType and a comment, with Id inherited from TranslationEntity.
 */
using Newtonsoft.Json;
using System;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationAuditItem : TranslationEntity
    {
        public int JobId { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        public DateTime EventDate { get; set; }
        public TranslationEventType EventType { get; set; }
        public string Comment { get; set; }
    }
}
