using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.MetricsPolicy), edited in ServiceSettingsWindow.
    /// </summary>
    internal sealed class TransportSetting : ProbeBase
    {
        public override Protocol Type => Configuration.Protocol.lb;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
        }

        protected override void DeserializeDetails(JObject details)
        {
        }
    }
}
