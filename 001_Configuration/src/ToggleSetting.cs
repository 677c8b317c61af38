using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.CookiePolicy), edited in ConfigurationWindow2.
    /// </summary>
    internal sealed class ToggleSetting : ProbeBase
    {
        public Direction Value;

        public bool Enabled2;

        public string Label = string.Empty;

        public override Configuration.Protocol Type => Configuration.Protocol.kz;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Value), (int)Value);
            details.Add(nameof(Enabled2), Enabled2);
            details.Add(nameof(Label), Label);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Value = (Direction)(int)details[nameof(Value)];
            Enabled2 = (bool)details[nameof(Enabled2)];
            Label = (string)details[nameof(Label)];
        }
    }
}
