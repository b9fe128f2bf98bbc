/*
 * Per-set notification settings: NotificationManager uses the four event strings as ';'-separated
 * recipient lists unless Inherit is set, and NotifyCreator adds the job's creator on Received.
 */
using Newtonsoft.Json;
using System;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class TranslationSetNotifications : TranslationKeyEntity
    {
        public Guid SetKey { get; set; }

        public bool Inherit { get; set; }

        public string Pending { get; set; }
        public string Submitted { get; set; }
        public string Received { get; set; }
        public string Approved { get; set; }

        public bool NotifyCreator { get; set; }
    }
}
