using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.ProxyPolicy), edited in ConfigurationWindow (PIpPage).
    /// </summary>
    internal sealed class TargetKindSetting : ProbeBase
    {
        public LogSeverity Target3;

        public override Configuration.Protocol Type => Configuration.Protocol.kx;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Target3), (int)Target3);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Target3 = (LogSeverity)(int)details[nameof(Target3)];
        }
    }
}
