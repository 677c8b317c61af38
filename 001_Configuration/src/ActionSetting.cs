using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.EncryptionPolicy), edited in ConfigurationWindow (PIpPage).
    /// </summary>
    internal sealed class ActionSetting : ProbeBase
    {
        public LogSeverity Action;

        public FeatureFlags Options2 = new FeatureFlags();

        public override Configuration.Protocol Type => Configuration.Protocol.kw;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Action), (int)Action);
            details.Add(nameof(Options2), Options2);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Action = (LogSeverity)(int)details[nameof(Action)];
            Options2 = details[nameof(Options2)].ToObject<FeatureFlags>();
        }
    }
}
