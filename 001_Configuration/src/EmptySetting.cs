using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.AuthPolicy), edited in no dialog (MainForm toggles Enabled).
    /// </summary>
    internal sealed class EmptySetting : ProbeBase
    {
        public override Protocol Type => Configuration.Protocol.lc;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
        }

        protected override void DeserializeDetails(JObject details)
        {
        }
    }
}
