using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.RoutingPolicy), edited in ListOptionsWindow.
    /// </summary>
    internal sealed class NameSetting : ProbeBase
    {
        public string Value = string.Empty;

        public override Configuration.Protocol Type => Configuration.Protocol.ld;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Value), Value);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Value = (string)details[nameof(Value)];
        }
    }
}
