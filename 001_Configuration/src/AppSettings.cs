using System;
using Newtonsoft.Json;

namespace Configuration
{
    /// <summary>
    /// Licence and account state reported by the service (pipe 17 and 26). Every flag starts
    /// cleared, so a missing or unreadable report never counts as a valid licence.
    /// </summary>
    internal sealed class AppSettings
    {
        public int rv;

        public bool ry;

        public bool sl;

        public bool sk;

        public DateTime? sd;

        public int sc;

        public string AccountId;

        public bool IsLinked;

        /// <summary>
        /// Null for an empty body.
        /// </summary>
        public static AppSettings Parse(string body) => string.IsNullOrEmpty(body) ? null : JsonConvert.DeserializeObject<AppSettings>(body);
    }
}
