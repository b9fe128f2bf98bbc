/*
 * Licence data holder serialized with unchanged member names; it computes nothing, so Valid,
 * Remaining and ExpiryDate agree only if whoever fills them sets them together.
 */
using System;
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core.Models
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
    public class LicenceInfo
    {
        public string Domains { get; set; }
        public string Key { get; set; }
        public LicenceState State { get; set; }

        public bool Valid { get; set; }

        public string CheckedHost { get; set; }
        public bool IsLocal { get; set; }
        public bool Expires { get; set; }
        public int Remaining { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}
