using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.BufferPolicy), edited in EntryListWindow.
    /// </summary>
    internal sealed class ModeSetting : ProbeBase
    {
        public ConnectionState Mode2;

        public override Configuration.Protocol Type => Configuration.Protocol.ku;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Mode2), (int)Mode2);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Mode2 = (ConnectionState)(int)details[nameof(Mode2)];
        }
    }
}
