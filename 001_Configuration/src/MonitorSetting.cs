using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.MonitoringPolicy), edited in SettingsDialog.
    /// </summary>
    internal sealed class MonitorSetting : ProbeBase
    {
        public override Protocol Type => Configuration.Protocol.la;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
        }

        protected override void DeserializeDetails(JObject details)
        {
        }
    }
}
