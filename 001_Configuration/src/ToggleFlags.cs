using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.RetryPolicy), edited in GeneralSettingsWindow.
    /// </summary>
    internal sealed class ToggleFlags : ProbeBase
    {
        public string[] Verbose = new string[0];

        public string[] Quiet = new string[0];

        public override Configuration.Protocol Type => Configuration.Protocol.ks;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Verbose), Verbose);
            details.Add(nameof(Quiet), Quiet);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Verbose = details[nameof(Verbose)].ToObject<string[]>();
            Quiet = details[nameof(Quiet)].ToObject<string[]>();
        }
    }
}
