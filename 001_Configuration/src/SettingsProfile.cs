using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Configuration
{
    /// <summary>
    /// The service's settings as the window edits them (pipe 48 reply, 49 push, 50 request):
    /// general values, exclusions, block rules, GeoIP policy, proxy, interface options and the
    /// settings of the 13 protocols. Read from XML or JSON; sent in the form the service reads and
    /// writes its settings (48-50): an element per setting, named as the service names it, with the
    /// value in its first attribute, and the service's defaults.
    /// </summary>
    internal sealed class SettingsProfile
    {
        public ConfigNode Secure = new ConfigNode("Nologo", true);

        public ConfigNode Retries = new ConfigNode("SyncInterval", 3);

        public ConfigNode DefaultHours = new ConfigNode("TimeoutPermLockoutMin", 24);

        public ConfigNode Verbosity = new ConfigNode("Timeout", 24);

        public ConfigNode Culture = new ConfigNode("NotifyOnError", true);

        public ValueSet Storage = new ValueSet();

        public ProxyList Rules = new ProxyList();

        public ProtectionSettings Output = new ProtectionSettings();

        public ConnectionSettings Behavior = new ConnectionSettings();

        public AppOptions Locale = new AppOptions();

        public EnabledSetting LoggingOptions = new EnabledSetting();
        public ToggleFlags RetryPolicy = new ToggleFlags();
        public PortList TimeoutPolicy = new PortList();
        public ModeSetting BufferPolicy = new ModeSetting();
        public TargetSetting CompressionPolicy = new TargetSetting();
        public TargetKindSetting ProxyPolicy = new TargetKindSetting();
        public ProtocolSetting HeaderPolicy = new ProtocolSetting();
        public ActionSetting EncryptionPolicy = new ActionSetting();
        public TransportSetting MetricsPolicy = new TransportSetting();
        public MonitorSetting MonitoringPolicy = new MonitorSetting();
        public NameSetting RoutingPolicy = new NameSetting();
        public EmptySetting AuthPolicy = new EmptySetting();
        public ToggleSetting CookiePolicy = new ToggleSetting();

        private IEnumerable<ProbeBase> Policies => new ProbeBase[]
        {
            LoggingOptions, RetryPolicy, TimeoutPolicy, BufferPolicy, CompressionPolicy, ProxyPolicy, HeaderPolicy,
            EncryptionPolicy, MetricsPolicy, MonitoringPolicy, RoutingPolicy, AuthPolicy, CookiePolicy
        };

        /// <summary>
        /// The settings of one protocol.
        /// </summary>
        public ProbeBase FindProperty(Protocol protocol) => Policies.First(p => p.Type == protocol);

        public string ToJson() => ToXml();

        public string ToXml()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement(nameof(SettingsProfile));
            doc.AppendChild(root);
            foreach (KeyValuePair<string, string> pair in Write())
                ((XmlElement)root.AppendChild(doc.CreateElement(pair.Key))).SetAttribute("value", pair.Value);
            return root.OuterXml;
        }

        /// <summary>
        /// XML or JSON, told apart by the first character. Missing values keep their defaults.
        /// </summary>
        public static SettingsProfile Parse(string text)
        {
            var values = new Dictionary<string, string>();
            text = (text ?? string.Empty).TrimStart();
            if (text.StartsWith("<"))
            {
                foreach (XmlNode node in SafeXmlDocument.FromXml(text).DocumentElement.ChildNodes)
                    if (node is XmlElement element && element.Attributes.Count > 0)
                        values[element.LocalName] = element.Attributes[0].Value;
            }
            else if (text.Length != 0)
            {
                foreach (KeyValuePair<string, JToken> pair in JObject.Parse(text))
                    values[pair.Key] = (string)pair.Value;
            }
            var profile = new SettingsProfile();
            profile.Read(values);
            return profile;
        }

        private Dictionary<string, string> Write()
        {
            var values = new Dictionary<string, string>
            {
                [Secure.Key] = Secure.Value,
                [Retries.Key] = Retries.Value,
                [DefaultHours.Key] = DefaultHours.Value,
                [Verbosity.Key] = Verbosity.Value,
                [Culture.Key] = Culture.Value,
                [nameof(Storage)] = JsonConvert.SerializeObject(Storage),
                ["PluginHostname"] = Rules.ToJson(),
                [nameof(Output)] = JsonConvert.SerializeObject(Output),
                [nameof(Behavior)] = Behavior.ToBase64(),
                [nameof(Locale)] = Locale.ToBase64()
            };
            foreach (ProbeBase policy in Policies)
                values[policy.GetType().Name] = policy.Serialize();
            return values;
        }

        private void Read(Dictionary<string, string> values)
        {
            string Get(string key) => values.TryGetValue(key, out string value) ? value : null;
            foreach (ConfigNode node in new[] { Secure, Retries, DefaultHours, Verbosity, Culture })
                if (Get(node.Key) != null)
                    node.Value = Get(node.Key);
            if (Get(nameof(Storage)) != null)
                Storage = JsonConvert.DeserializeObject<ValueSet>(Get(nameof(Storage)));
            if (Get("PluginHostname") != null)
                Rules = ProxyList.FromJson(Get("PluginHostname"));
            if (Get(nameof(Output)) != null)
                Output = JsonConvert.DeserializeObject<ProtectionSettings>(Get(nameof(Output)));
            if (Get(nameof(Behavior)) != null)
                Behavior = ConnectionSettings.FromBase64(Get(nameof(Behavior)));
            if (Get(nameof(Locale)) != null)
                Locale = AppOptions.FromBase64(Get(nameof(Locale)));
            LoggingOptions = Load(LoggingOptions, Get);
            RetryPolicy = Load(RetryPolicy, Get);
            TimeoutPolicy = Load(TimeoutPolicy, Get);
            BufferPolicy = Load(BufferPolicy, Get);
            CompressionPolicy = Load(CompressionPolicy, Get);
            ProxyPolicy = Load(ProxyPolicy, Get);
            HeaderPolicy = Load(HeaderPolicy, Get);
            EncryptionPolicy = Load(EncryptionPolicy, Get);
            MetricsPolicy = Load(MetricsPolicy, Get);
            MonitoringPolicy = Load(MonitoringPolicy, Get);
            RoutingPolicy = Load(RoutingPolicy, Get);
            AuthPolicy = Load(AuthPolicy, Get);
            CookiePolicy = Load(CookiePolicy, Get);
        }

        private static T Load<T>(T current, Func<string, string> get) where T : ProbeBase
        {
            string data = get(typeof(T).Name);
            return data == null ? current : (T)ProbeBase.Create(typeof(T), data);
        }
    }
}
