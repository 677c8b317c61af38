using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.TimeoutPolicy), edited in OptionsWindow2.
    /// </summary>
    internal sealed class PortList : ProbeBase
    {
        public int[] Ports2 = new int[0];

        public string[] Protocols = new string[0];

        public override Configuration.Protocol Type => Configuration.Protocol.kt;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Ports2), Ports2);
            details.Add(nameof(Protocols), Protocols);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Ports2 = details[nameof(Ports2)].ToObject<int[]>();
            Protocols = details[nameof(Protocols)].ToObject<string[]>();
        }
    }
}
