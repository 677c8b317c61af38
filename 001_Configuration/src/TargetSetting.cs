using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// Settings of one protected protocol (SettingsProfile.CompressionPolicy), edited in SettingsWindow.
    /// </summary>
    internal sealed class TargetSetting : ProbeBase
    {
        public SessionEvent Target2;

        public bool IsDefault;

        public string Name = string.Empty;

        public string DisplayName => Name;

        public string[] Verbose = new string[0];

        public string[] Quiet = new string[0];

        public override Configuration.Protocol Type => Configuration.Protocol.kv;

        protected override void SerializeDetails(Dictionary<string, object> details)
        {
            details.Add(nameof(Target2), (int)Target2);
            details.Add(nameof(IsDefault), IsDefault);
            details.Add(nameof(Name), Name);
            details.Add(nameof(Verbose), Verbose);
            details.Add(nameof(Quiet), Quiet);
        }

        protected override void DeserializeDetails(JObject details)
        {
            Target2 = (SessionEvent)(int)details[nameof(Target2)];
            IsDefault = (bool)details[nameof(IsDefault)];
            Name = (string)details[nameof(Name)];
            Verbose = details[nameof(Verbose)].ToObject<string[]>();
            Quiet = details[nameof(Quiet)].ToObject<string[]>();
        }
    }
}
