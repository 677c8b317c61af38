using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration {
    /// <summary>
    /// Writes the entries and the payload under fixed keys. The payload is spliced in as raw JSON
    /// text, not serialized as an object.
    /// </summary>
    [JsonConverter(typeof(Profile.ProfileConverter))]
    internal sealed class Profile : EventArgs {
        private Payload payload;
        private AuditRecord[] entries;
        public Payload Payload {
            get {return this.payload;}
            set {this.payload = value;}
        }
        
        public bool HasNoPayload {
            get {
                return this.Payload == null;
            }
        }
        
        public AuditRecord[] Entries {
            get {return this.entries;}
            set {this.entries = value;}
        }
        
        /// <summary>
        /// A null or empty string gives a new Profile with a null Payload and null Entries, so
        /// HasNoPayload is true.
        /// </summary>
        public static Profile FromJson(string json) {
            if ((!string.IsNullOrEmpty(json) ? 0 : 1) == 0) {
                return JsonConvert.DeserializeObject<Profile>(json);
            }
            return new Profile();
        }
        
        public Profile() {
        }
        
        private class ProfileConverter : JsonConverter{
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                Profile profile = (Profile)value;
                writer.WriteStartObject();
                writer.WritePropertyName(StringDecoder.Decode(4727));
                serializer.Serialize(writer, profile.Entries);
                writer.WritePropertyName(StringDecoder.Decode(4723));
                Payload current = profile.Payload;
                string raw;
                // A missing payload and a payload whose ToJson returns null both end up with the
                // same fallback literal. That way the key always has a value.
                if ((current == null ? 0 : 1) == 0) {
                    raw = null;
                }
                else {
                    raw = current.ToJson();
                }
                if ((raw == null ? 0 : 1) == 0) {
                    raw = StringDecoder.Decode(4725);
                }
                // WriteRawValue copies the text as it is. The text must already be one valid JSON
                // value, or the output is malformed.
                writer.WriteRawValue(raw);
                writer.WriteEndObject();
            }
            
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                var json = JObject.Load(reader);
                var profile = new Profile();
                // Entries are optional on read. If they are absent, the property stays null.
                if (json.TryGetValue(StringDecoder.Decode(4609), out var entries)) {
                    profile.Entries = entries.ToObject<AuditRecord[]>();
                }
                // A JSON null token leaves Payload null, matching what WriteJson produces for a
                // missing payload.
                if (json[StringDecoder.Decode(4648)].Type != JTokenType.Null) {
                    // The token is re-rendered without indentation and handed to Payload.FromJson,
                    // so the payload keeps its own parsing rules.
                    profile.Payload = Payload.FromJson(json[StringDecoder.Decode(4648)].ToString(Formatting.None));
                }
                return profile;
            }
            
            public override bool CanConvert(Type objectType) {
                return typeof(Profile).IsAssignableFrom(objectType);
            }
            
        }
    }
    
    internal sealed class ExecutionTask : AutomationTask {
        public string Command;
        public AuditRecord Rule;
        public string Label;
        internal override TaskKind Type {
            get {
                return TaskKind.Execute;
            }
        }
        
        /// <summary>
        /// Each value is XML-escaped before it goes into the format string. Markup characters in a
        /// command or label then cannot change the element structure.
        /// </summary>
        protected override string SerializeTaskDetails() {
            var builder = new StringBuilder();
            builder.AppendFormat(StringDecoder.Decode(4654), StringDecoder.Decode(4657), System.Security.SecurityElement.Escape(this.Command));
            // A null Rule gives a null string here instead of calling ToJson.
            builder.AppendFormat(StringDecoder.Decode(4654), StringDecoder.Decode(4588), System.Security.SecurityElement.Escape(this.Rule?.ToJson()));
            builder.AppendFormat(StringDecoder.Decode(4654), StringDecoder.Decode(4578), System.Security.SecurityElement.Escape(this.Label));
            return builder.ToString();
        }
        
        protected override AutomationTask DeserializeTask(string xml) {
            var element = SafeXmlDocument.FromXml(xml).DocumentElement;
            return new ExecutionTask {Command = element[StringDecoder.Decode(4493)].InnerText, Rule = AuditRecord.FromJson(element[StringDecoder.Decode(4527)].InnerText), Label = element[StringDecoder.Decode(3896)].InnerText};
        }
        
        /// <summary>
        /// With mask left at true, the command is passed through MaskSecret before it is shown. The
        /// command is left out entirely when Auth is non-null and its Kind is zero.
        /// </summary>
        protected override void ToHRDictInternal(Dictionary<string, object> values, bool mask = true) {
            AuthSettings auth = this.Options;
            if (auth == null || auth.Kind != 0) {
                values[StringDecoder.Decode(3902)] = mask ? this.Mask(this.Command) : this.Command;
            }
            values[StringDecoder.Decode(3895)] = this.Rule.Key;
            values[StringDecoder.Decode(3790)] = this.Label;
        }
        
        protected override void FromHRDictInternal(Dictionary<string, object> values) {
            // Command must be assigned before AuthSettings.Create runs, because Auth is rebuilt
            // from the new command text. A null value clears the command and still rebuilds Auth.
            if (values.TryGetValue(StringDecoder.Decode(3782), out var command)) {
                this.Command = command != null ? command.ToString() : null;
                this.Options = AuthSettings.Create(this.Command);
            }
            if (values.TryGetValue(StringDecoder.Decode(3817), out var rule)) {
                // Only the address survives this round trip. Any other part of the previous Rule
                // is replaced by a fresh AuditRecord.
                this.Rule = new AuditRecord {Key = rule.ToString()};
            }
            if (values.TryGetValue(StringDecoder.Decode(3721), out var label)) {
                this.Label = label?.ToString();
            }
        }
        
        public ExecutionTask() {
        }
    }
    
    /// <summary>
    /// Base for per-protocol probes. The shared settings are stored under static keys, and each
    /// subclass adds its own details to the same dictionary.
    /// </summary>
    internal abstract class ProbeBase {
        public bool Enabled;
        private ushort[] ports;
        public ProbeMode Mode;
        private string[] hosts;
        private static readonly string EnabledKey;
        private static readonly string PortStrategyKey;
        private static readonly string PortsKey;
        private static readonly string ModeKey;
        private static readonly string UseDefaultsKey;
        private static readonly string OptionsKey;
        private static readonly string TargetKey;
        private static readonly string VerifyKey;
        private static readonly string HostsKey;
        public abstract Protocol Type {get;}
        protected abstract void SerializeDetails(Dictionary<string, object> details);
        protected abstract void DeserializeDetails(JObject details);
        /// <summary>
        /// The display name comes from ProbeProtocolNames, not ProbeTypeNames.
        /// </summary>
        public string Protocol {
            get {
                return ProbeProtocolNames.Instance[Type];
            }
        }
        
        public PortSelection PortStrategy {
            get {return this.portStrategy;}
            set {this.portStrategy = value;}
        }
        
        public virtual ushort[] DefaultPorts {
            get {return this.defaultPorts;}
        }
        
        /// <summary>
        /// A null or empty stored array falls back to DefaultPorts. Callers therefore never see an
        /// empty port list unless the defaults are empty too. Serialize writes this resolved list,
        /// so after a save and a load the defaults are stored explicitly.
        /// </summary>
        public ushort[] Ports {
            get {
                if ((!Enumerables.IsNullOrEmpty(this.ports) ? 0 : 1) == 0) {
                    return this.ports;
                }
                return DefaultPorts;
            }
            set {this.ports = value;}
        }
        
        /// <summary>
        /// Ranges without addresses are dropped both when set and when read. The stored array and
        /// the returned array only ever hold ranges for which HasAddresses is true.
        /// </summary>
        public IpRange[] Options {
            get {
                return this.options.Where(option => option.HasAddresses).ToArray();
            }
            set {
                this.options = value.Where(option => option.HasAddresses).ToArray();
            }
        }
        
        /// <summary>
        /// When no hosts are stored, this returns a one-element array holding an empty string,
        /// never an empty array.
        /// </summary>
        public string[] Hosts {
            get {
                if ((!Enumerables.IsNullOrEmpty(this.hosts) ? 0 : 1) == 0) {
                    return this.hosts;
                }
                return new string[] {string.Empty};
            }
            set {this.hosts = value;}
        }
        
        /// <summary>
        /// Base properties go in first, then subclass details. Dictionary.Add throws on a duplicate
        /// key, so a subclass must not reuse a base key. The JSON is UTF-8 encoded and then Base64
        /// encoded.
        /// </summary>
        public string Serialize() {
            var values = new Dictionary<string, object>();
            WriteBaseProperties(values);
            SerializeDetails(values);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(values)));
        }
        
        private void WriteBaseProperties(Dictionary<string, object> values) {
            values.Add(EnabledKey, Enabled);
            values.Add(PortStrategyKey, (int)this.PortStrategy);
            values.Add(PortsKey, this.Ports);
            values.Add(ModeKey, (int)this.Mode);
            values.Add(UseDefaultsKey, this.UseDefaults);
            values.Add(OptionsKey, this.Options);
            values.Add(TargetKey, this.Target);
            values.Add(VerifyKey, this.Verify);
            values.Add(HostsKey, this.Hosts);
        }
        
        /// <summary>
        /// A null or empty string gives a probe with default settings. If decoding or parsing
        /// fails, the error is reported with the raw data and the probe is still returned. Fields
        /// read before the failure keep their new values, and the rest keep their defaults.
        /// </summary>
        public static ProbeBase Create(Type type, string data) {
            var probe = (ProbeBase)Activator.CreateInstance(type);
            if ((string.IsNullOrEmpty(data) ? 0 : 1) == 0) {
                return probe;
            }
            try {
                var json = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
                probe.ReadBaseProperties(json);
                probe.DeserializeDetails(json);
            }
            catch (Exception ex) {
                Notifier.Notify(string.Format(StringDecoder.Decode(4660), ex, data));
            }
            return probe;
        }
        
        /// <summary>
        /// Every key is required. A missing key or a wrong token type throws, and Create catches
        /// it, so the order of reads decides which fields are already set when that happens.
        /// </summary>
        private void ReadBaseProperties(JObject json) {
            Enabled = (bool)json[EnabledKey];
            this.PortStrategy = (PortSelection)(int)json[PortStrategyKey];
            this.Ports = json[PortsKey].ToObject<ushort[]>();
            this.Mode = (ProbeMode)(int)json[ModeKey];
            this.UseDefaults = (bool)json[UseDefaultsKey];
            this.Options = json[OptionsKey].ToObject<IpRange[]>();
            this.Target = json[TargetKey].ToObject<Endpoint>();
            this.Verify = (bool)json[VerifyKey];
            this.Hosts = json[HostsKey].ToObject<string[]>();
        }
        
        /// <summary>
        /// Range options are only listed when the mode is the default value and UseDefaults is
        /// false. The target endpoint is only shown in SingleEndpoint mode.
        /// </summary>
        protected virtual void AppendDescription(StringBuilder builder) {
            builder.Append(StringDecoder.Decode(4576) + ProbeModeNames.Instance[this.Mode] + StringDecoder.Decode(4494));
            if (this.Mode == default(ProbeMode)) {
                builder.Append(string.Format(StringDecoder.Decode(4480), this.UseDefaults));
                if (!this.UseDefaults) {
                    builder.Append(StringDecoder.Decode(2090) + string.Join(StringDecoder.Decode(1992), (object[])this.Options) + StringDecoder.Decode(4494));
                }
            }
            if (ProbeMode.SingleEndpoint == this.Mode) {
                builder.Append(StringDecoder.Decode(2040) + IndentedFormatter.ToIndentedString<object>(this.Target.ToDictionary(), 6, false, StringDecoder.Decode(1944), null, false) + StringDecoder.Decode(4494));
            }
            builder.Append(StringDecoder.Decode(1963) + ShortArrayCodec.Format(this.Ports) + StringDecoder.Decode(4494));
        }
        
        private PortSelection portStrategy = PortSelection.Default;
        private readonly ushort[] defaultPorts = new ushort[0];
        public bool UseDefaults = true;
        private IpRange[] options = new IpRange[0];
        public Endpoint Target = Endpoint.Empty;
        public bool Verify = true;
        
        protected ProbeBase() {
        }
        
        /// <summary>
        /// These keys are the stored format. Changing any of them makes previously serialized
        /// probes fail to load in Create.
        /// </summary>
        static ProbeBase() {
            EnabledKey = StringDecoder.Decode(1980);
            PortStrategyKey = StringDecoder.Decode(1972);
            PortsKey = StringDecoder.Decode(1971);
            ModeKey = StringDecoder.Decode(1862);
            UseDefaultsKey = StringDecoder.Decode(1858);
            OptionsKey = StringDecoder.Decode(1871);
            TargetKey = StringDecoder.Decode(1969);
            VerifyKey = StringDecoder.Decode(1867);
            HostsKey = StringDecoder.Decode(1882);
        }
    }
    
    /// <summary>
    /// Lookups for protocols not in this table resolve through Protocol.Unknown. Lazy creates a
    /// single shared instance on first use.
    /// </summary>
    internal sealed class ProbeTypeNames : DatePicker<Protocol> {
        public static ProbeTypeNames Instance {
            get {
                return instance.Value;
            }
        }
        
        private ProbeTypeNames(): base(new Dictionary<Protocol, string>{{Protocol.Rdp, StringDecoder.Decode(4356)}, {Protocol.RdWeb, StringDecoder.Decode(4368)}, {Protocol.RdGateway, StringDecoder.Decode(4386)}, {Protocol.Ftp, StringDecoder.Decode(4412)}, {Protocol.Smtp, StringDecoder.Decode(4296)}, {Protocol.Pop3, StringDecoder.Decode(4293)}, {Protocol.Imap, StringDecoder.Decode(4310)}, {Protocol.MsSql, StringDecoder.Decode(4323)}, {Protocol.MySql, StringDecoder.Decode(4348)}, {Protocol.Voip, StringDecoder.Decode(4238)}, {Protocol.IpSec, StringDecoder.Decode(4255)}, {Protocol.WebForms, StringDecoder.Decode(4267)}, {Protocol.Exchange, StringDecoder.Decode(4283)}}, Protocol.Unknown, null){}
        
        private static readonly Lazy<ProbeTypeNames> instance = new Lazy<ProbeTypeNames>(() => new ProbeTypeNames());
    }
    
    internal sealed class ProbeProtocolNames : DatePicker<Protocol> {
        public static ProbeProtocolNames Instance {
            get {
                return instance.Value;
            }
        }
        
        private ProbeProtocolNames(): base(new Dictionary<Protocol, string>{{Protocol.Rdp, StringDecoder.Decode(4277)}, {Protocol.RdWeb, StringDecoder.Decode(4169)}, {Protocol.RdGateway, StringDecoder.Decode(4160)}, {Protocol.Ftp, StringDecoder.Decode(4187)}, {Protocol.Smtp, StringDecoder.Decode(4191)}, {Protocol.Pop3, StringDecoder.Decode(4176)}, {Protocol.Imap, StringDecoder.Decode(4181)}, {Protocol.MsSql, StringDecoder.Decode(4206)}, {Protocol.MySql, StringDecoder.Decode(4222)}, {Protocol.Voip, StringDecoder.Decode(4208)}, {Protocol.IpSec, StringDecoder.Decode(4102)}, {Protocol.WebForms, StringDecoder.Decode(4122)}, {Protocol.Exchange, StringDecoder.Decode(4114)}}, Protocol.Unknown, null){}
        
        private static readonly Lazy<ProbeProtocolNames> instance = new Lazy<ProbeProtocolNames>(() => new ProbeProtocolNames());
    }
    
    internal sealed class ProbeModeNames : DatePicker<ProbeMode> {
        public static ProbeModeNames Instance {
            get {
                return instance.Value;
            }
        }
        
        private ProbeModeNames(): base(new Dictionary<ProbeMode, string>{{ProbeMode.Ranges, StringDecoder.Decode(4195)}, {ProbeMode.SingleEndpoint, StringDecoder.Decode(3918)}}, ProbeMode.Unknown, null){}
        
        private static readonly Lazy<ProbeModeNames> instance = new Lazy<ProbeModeNames>(() => new ProbeModeNames());
    }
    
    public static class FlagExtensions {
        /// <summary>
        /// Each set flag appends its fragment in a fixed order. The trailing commas and spaces are
        /// then trimmed, so no flags gives an empty string.
        /// </summary>
        public static string ToDisplayString(this AddressFlags flags) {
            var text = string.Empty;
            if (flags.HasFlag(AddressFlags.Wildcard)) {
                text += StringDecoder.Decode(4117);
            }
            if (flags.HasFlag(AddressFlags.Resolved)) {
                text += StringDecoder.Decode(4060);
            }
            if (flags.HasFlag(AddressFlags.Reachable)) {
                text += StringDecoder.Decode(4074);
            }
            if (flags.HasFlag(AddressFlags.Local)) {
                text += StringDecoder.Decode(3996);
            }
            if (flags.HasFlag(AddressFlags.Verified)) {
                text += StringDecoder.Decode(4009);
            }
            if (flags.HasFlag(AddressFlags.Blocked)) {
                text += StringDecoder.Decode(4025);
            }
            if (flags.HasFlag(AddressFlags.Reserved)) {
                text += StringDecoder.Decode(1481);
            }
            return text.TrimEnd(',', ' ');
        }
    }
    
    [JsonConverter(typeof(Endpoint.EndpointConverter))]
    internal sealed class Endpoint {
        public AddressFlags Flags;
        /// <summary>
        /// True when either Address or Host is null or empty.
        /// </summary>
        public bool IsIncomplete {
            get {
                return (!string.IsNullOrEmpty(this.Address) ? 0 : 1) != 0 || string.IsNullOrEmpty(this.Host);
            }
        }
        
        public bool AllowsRouting {
            get {
                return !Flags.HasFlag(AddressFlags.Local);
            }
        }
        
        /// <summary>
        /// True only when the endpoint is not Local; is Resolved, Reachable and Verified; is not
        /// Wildcard; and its upper-cased host contains neither marker string. Any other combination
        /// gives false.
        /// </summary>
        public bool IsValidHostname {
            get {
                if (AllowsRouting) {
                    if (Flags.HasFlag(AddressFlags.Resolved)) {
                        if (Flags.HasFlag(AddressFlags.Reachable)) {
                            if (Flags.HasFlag(AddressFlags.Verified)) {
                                if (!Flags.HasFlag(AddressFlags.Wildcard)) {
                                    return !StringExtensions.ContainsAnyOf(this.Host.ToUpperInvariant(), new string[] {StringDecoder.Decode(1493), StringDecoder.Decode(1508)});
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }
        
        public Dictionary<string, object> ToDictionary() {
            return new Dictionary<string, object> {[StringDecoder.Decode(1450)] = this.Address, [StringDecoder.Decode(1449)] = this.Host, [StringDecoder.Decode(1442)] = FlagExtensions.ToDisplayString(this.Flags)};
        }
        
        /// <summary>
        /// Equality uses Address and Host only. Flags are ignored, so two endpoints that differ
        /// only in flags are equal.
        /// </summary>
        public override bool Equals(object other) {
            if ((other == null ? 0 : 1) == 0) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            if (other.GetType() != GetType()) {
                return false;
            }
            return EqualsCore((Endpoint)other);
        }
        
        private bool EqualsCore(Endpoint other) {
            return string.Equals(this.Address, other.Address) && string.Equals(this.Host, other.Host);
        }
        
        /// <summary>
        /// FNV-1a style mixing over Address then Host, with the signed offset basis and the
        /// 16777619 prime. A null field contributes 0. Flags are left out to stay consistent with
        /// Equals. Unchecked lets the multiplication wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                return (-2128831035 * 16777619 ^ ((this.Address == null ? 0 : 1) != 0 ? this.Address.GetHashCode() : 0)) * 16777619 ^ ((this.Host == null ? 0 : 1) != 0 ? this.Host.GetHashCode() : 0);
            }
        }
        
        public string Address = string.Empty;
        public string Host = string.Empty;
        public Endpoint() {
        }
        
        /// <summary>
        /// One shared instance is the default Target of every probe.
        /// </summary>
        public static Endpoint Empty = new Endpoint();
        private class EndpointConverter : JsonConverter{
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                var endpoint = (Endpoint)value;
                writer.WriteStartObject();
                writer.WritePropertyName(StringDecoder.Decode(4027));
                serializer.Serialize(writer, endpoint.Address);
                writer.WritePropertyName(StringDecoder.Decode(4011));
                serializer.Serialize(writer, endpoint.Host);
                writer.WritePropertyName(StringDecoder.Decode(4005));
                // Flags go through the serializer, and ReadJson reads them back with an int cast.
                serializer.Serialize(writer, endpoint.Flags);
                writer.WriteEndObject();
            }
            
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                var json = JObject.Load(reader);
                // All three keys must be present. A missing flags token makes the int cast throw.
                return new Endpoint {Address = (string)json[StringDecoder.Decode(3912)], Host = (string)json[StringDecoder.Decode(3908)], Flags = (AddressFlags)(int)json[StringDecoder.Decode(3930)]};
            }
            
            public override bool CanConvert(Type objectType) {
                return typeof(Endpoint).IsAssignableFrom(objectType);
            }
            
        }
    }
    
    [JsonConverter(typeof(ScanRequest.ScanRequestConverter))]
    internal sealed class ScanRequest : EventArgs {
        /// <summary>
        /// No null or empty guard here, unlike Profile.FromJson.
        /// </summary>
        public static ScanRequest FromJson(string json) {
            return JsonConvert.DeserializeObject<ScanRequest>(json);
        }
        
        public bool Recursive = true;
        public Endpoint[] Endpoints = new Endpoint[0];
        public ScanRequest() {
        }
        
        private static readonly string EndpointsKey = StringDecoder.Decode(3910);
        private static readonly string RecursiveKey = StringDecoder.Decode(3840);
        private class ScanRequestConverter : JsonConverter{
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                var request = (ScanRequest)value;
                writer.WriteStartObject();
                writer.WritePropertyName(ScanRequest.EndpointsKey);
                serializer.Serialize(writer, request.Endpoints);
                writer.WritePropertyName(ScanRequest.RecursiveKey);
                serializer.Serialize(writer, request.Recursive);
                writer.WriteEndObject();
            }
            
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                var json = JObject.Load(reader);
                // Both keys are required. A missing recursive key makes the bool cast throw.
                return new ScanRequest {Endpoints = json[ScanRequest.EndpointsKey].ToObject<Endpoint[]>(), Recursive = (bool)json[ScanRequest.RecursiveKey]};
            }
            
            public override bool CanConvert(Type objectType) {
                return typeof(ScanRequest).IsAssignableFrom(objectType);
            }
            
        }
    }
    
    internal sealed class ScanPhaseNames : DatePicker<ConnectionState> {
        public static ScanPhaseNames Instance {
            get {
                return instance.Value;
            }
        }
        
        /// <summary>
        /// Unlisted states resolve through ConnectionState.Unknown.
        /// </summary>
        private ScanPhaseNames(): base(new Dictionary<ConnectionState, string>{{ConnectionState.Disabled, StringDecoder.Decode(3928)}, {ConnectionState.Enabled, StringDecoder.Decode(3946)}, {ConnectionState.Failed, StringDecoder.Decode(3936)}, {ConnectionState.Succeeded, StringDecoder.Decode(3846)}, {ConnectionState.Pending, StringDecoder.Decode(3873)}}, ConnectionState.Unknown, null){}
        
        private static readonly Lazy<ScanPhaseNames> instance = new Lazy<ScanPhaseNames>(() => new ScanPhaseNames());
    }
}
