using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.HeaderPolicy), edited in ConfigurationWindow (PIpPage).
    /// </summary>
    internal sealed class ProtocolSetting : ProbeBase
    {
        public LogSeverity Protocol2;

        public override Configuration.Protocol Type => Configuration.Protocol.ky;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Protocol2), (int)Protocol2);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Protocol2 = (LogSeverity)(int)details[nameof(Protocol2)];
        }
    }
}
