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
    /// settings of the 13 protocols. Read from XML or JSON; sent as JSON.
    /// </summary>
    internal sealed class SettingsProfile
    {
        public ConfigNode Secure = new ConfigNode(nameof(Secure), true);

        public ConfigNode Retries = new ConfigNode(nameof(Retries), 5);

        public ConfigNode DefaultHours = new ConfigNode(nameof(DefaultHours), 24);

        public ConfigNode Verbosity = new ConfigNode(nameof(Verbosity), 2);

        public ConfigNode Culture = new ConfigNode(nameof(Culture), true);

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

        public string ToJson()
        {
            var json = new JObject();
            foreach (KeyValuePair<string, string> pair in Write())
                json[pair.Key] = pair.Value;
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        public string ToXml()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement(nameof(SettingsProfile));
            doc.AppendChild(root);
            foreach (KeyValuePair<string, string> pair in Write())
                root.AppendChild(doc.CreateElement(pair.Key)).InnerText = pair.Value;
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
                    if (node is XmlElement element)
                        values[element.LocalName] = element.InnerText;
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
                [nameof(Secure)] = Secure.Value,
                [nameof(Retries)] = Retries.Value,
                [nameof(DefaultHours)] = DefaultHours.Value,
                [nameof(Verbosity)] = Verbosity.Value,
                [nameof(Culture)] = Culture.Value,
                [nameof(Storage)] = JsonConvert.SerializeObject(Storage),
                [nameof(Rules)] = Rules.ToJson(),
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
            if (Get(nameof(Rules)) != null)
                Rules = ProxyList.FromJson(Get(nameof(Rules)));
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
