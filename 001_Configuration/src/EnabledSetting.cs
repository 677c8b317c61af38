using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.LoggingOptions), edited in ConfigWindow.
    /// </summary>
    internal sealed class EnabledSetting : ProbeBase
    {
        public bool Enabled3;

        public string Value = string.Empty;

        public override Configuration.Protocol Type => Configuration.Protocol.kr;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Enabled3), Enabled3);
            details.Add(nameof(Value), Value);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Enabled3 = (bool)details[nameof(Enabled3)];
            Value = (string)details[nameof(Value)];
        }
    }
}
