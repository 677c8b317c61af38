using Newtonsoft.Json;

namespace Configuration
{
    /// <summary>
    /// A support request (pipe 213) or the diagnostics the service reports for one (212): name
    /// (dj), e-mail (qd), comment and the diagnostic text (ix).
    /// </summary>
    internal sealed class Record
    {
        public string dj;

        public string qd;

        public string Comment;

        public string ix;

        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// The service's diagnostics document (pipe 212): its notes element is the report.
        /// </summary>
        public static Record FromXml(string xml) => string.IsNullOrEmpty(xml) ? null : new Record { ix = SafeXmlDocument.FromXml(xml).DocumentElement["notes"]?.InnerText };
    }
}
