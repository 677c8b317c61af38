using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

[JsonConverter(typeof(JsonConverterImpl))]
public class WaitItem
{
    //--- members ---
    public IpRange Client = IpRange.Empty;
    private string hostname;
    private string group = string.Empty;
    public string Hostname
    {
        // Null or empty reads as ANONYMOUS. A hostname set to "???" is therefore treated as absent
        // by HasHostname and is dropped on serialization.
        get { return !string.IsNullOrEmpty(hostname) ? hostname : ANONYMOUS; }
        set { hostname = value; }
    }
    public string Group
    {
        // An empty group falls back to the name for LocalPort, and that name is never stored.
        // Serializers read the private field so only an explicit group round-trips.
        get { return !string.IsNullOrEmpty(group) ? group : TargetNames.Names[LocalPort]; }
        set { group = value; }
    }
    public string UserName = string.Empty;
    public string Domain = string.Empty;
    public Target LocalPort;
    /// <summary>
    /// Settings is not written by either serializer and takes no part in equality. A deserialized
    /// item gets the current time.
    /// </summary>
    public DateTime Settings = DateTime.Now;
    public bool IsSuccessState => LocalPort == Target.None;
    public bool HasHostname => ANONYMOUS != Hostname;
    public static string ANONYMOUS = "???";

    //--- methods ---
    public override string ToString()
    {
        return String.Format("{0}: on {1}:{2} [{3}]", Client, Hostname, UserName, Domain) + String.Format(" => User: {0} - Domain: {1}, Started: {2}", Group, LocalPort, Settings);
    }
    public string Serialize() => JsonConvert.SerializeObject(this);

    public string SerializeAsXml()
    {
        StringBuilder xml = new StringBuilder();
        xml.Append("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n");
        xml.Append("<Connection>\r\n");
        // The tag names here do not match the members they hold. DeserializeFromXml reads the same
        // tags back, so any rename must change both methods together.
        xml.AppendFormat("  <UserName>{0}</UserName>\r\n", SecurityElement.Escape(Client.ToCidrString()));
        if (HasHostname)
        {
            xml.AppendFormat("  <Client>{0}</Client>\r\n", SecurityElement.Escape(Hostname));
        }
        if (!string.IsNullOrEmpty(UserName))
        {
            xml.AppendFormat("  <Hostname>{0}</Hostname>\r\n", SecurityElement.Escape(UserName));
        }
        if (!string.IsNullOrEmpty(Domain))
        {
            xml.AppendFormat("  <Username>{0}</Username>\r\n", SecurityElement.Escape(Domain));
        }
        if (!string.IsNullOrEmpty(group))
        {
            xml.AppendFormat("  <Group>{0}</Group>\r\n", SecurityElement.Escape(group));
        }
        // RDP is left out. On read, a missing LocalPort leaves the field at default(Target).
        if (Target.RDP != LocalPort)
        {
            xml.AppendFormat("  <LocalPort>{0}</LocalPort>\r\n", (int)LocalPort);
        }
        xml.Append("</Connection>");
        return xml.ToString();
    }

    public static WaitItem Deserialize(string serialized)
    {
        // The format is picked from the first character only. Leading whitespace or a BOM ends in
        // NotSupportedException.
        if (string.IsNullOrEmpty(serialized)) { throw new ArgumentNullException("Serialized connection must never be NULL or empty"); }
        if ('{' == serialized[0])
        {
            return JsonConvert.DeserializeObject<WaitItem>(serialized);
        }
        else if ('<' == serialized[0])
        {
            return DeserializeFromXml(serialized);
        }
        else
        {
            throw new System.NotSupportedException("Unsupported connection format: " + serialized);
        }
    }

    public static WaitItem DeserializeFromXml(string xml)
    {
        SafeXmlDocument doc = SafeXmlDocument.Parse(xml);
        // Accepts either a document whose root is the record itself or one that wraps a Connection
        // child.
        XmlElement root = doc.DocumentElement["Connection"];
        if (null == root) { root = doc.DocumentElement; }
        WaitItem connection = new WaitItem();
        if (null != root["UserName"])  { connection.Client    = IpRange.Parse(root["UserName"].InnerText); }
        if (null != root["Client"])    { connection.Hostname  = root["Client"].InnerText; }
        if (null != root["Hostname"])  { connection.UserName  = root["Hostname"].InnerText; }
        if (null != root["Username"])  { connection.Domain    = root["Username"].InnerText; }
        if (null != root["Group"])     { connection.group     = root["Group"].InnerText; }
        // int.Parse throws on non-numeric text. Any integer is cast without checking that Target
        // defines it.
        if (null != root["LocalPort"]) { connection.LocalPort = (Target) int.Parse(root["LocalPort"].InnerText); }
        return connection;
    }

    public override bool Equals(object other)
    {
        if (null == other) { return false; }
        if (ReferenceEquals(this, other)) { return true; }
        if (other.GetType() != GetType()) { return false; }
        return EqualsCore((WaitItem)other);
    }
    public bool Equals(WaitItem _set)
    {
        if (ReferenceEquals(null, _set)) { return false; }
        if (ReferenceEquals(this, _set)) { return true; }
        return EqualsCore(_set);
    }
    private bool EqualsCore(WaitItem _set)
    {
        // This compares through the Group and Hostname getters, so an empty field equals one
        // holding the fallback value. GetHashCode uses the same getters to stay consistent.
        return Client == _set.Client
            && string.Equals(Group, _set.Group)
            && string.Equals(Hostname, _set.Hostname)
            && string.Equals(UserName, _set.UserName)
            && string.Equals(Domain, _set.Domain)
            && LocalPort == _set.LocalPort;
    }
    public override int GetHashCode()
    {
        unchecked
        {
            // This is a constant seed. The product wraps inside unchecked, and each field is then
            // mixed by xor and multiply.
            int hash = -2128831035 * 16777619;
            hash = (hash ^ (Client == null ? 0 : Client.GetHashCode())) * 16777619;
            hash = (hash ^ (Group == null ? 0 : Group.GetHashCode())) * 16777619;
            hash = (hash ^ (Hostname == null ? 0 : Hostname.GetHashCode())) * 16777619;
            hash = (hash ^ (UserName == null ? 0 : UserName.GetHashCode())) * 16777619;
            hash = (hash ^ (Domain == null ? 0 : Domain.GetHashCode())) * 16777619;
            return hash ^ LocalPort.GetHashCode();
        }
    }

    public static bool operator ==(WaitItem _set1, WaitItem _set2)
    {
        // Two nulls are equal. A null on the left only is unequal, without calling Equals.
        return ReferenceEquals(null, _set1) ? ReferenceEquals(null, _set2) : _set1.Equals(_set2);
    }

    public static bool operator !=(WaitItem _set1, WaitItem _set2) => !(_set1 == _set2);

    //--- inner types ---

    private class JsonConverterImpl : JsonConverter
    {
        //--- methods ---
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            WaitItem conn = (WaitItem)value;
            writer.WriteStartObject();
            writer.WritePropertyName("Client");
            serializer.Serialize(writer, conn.Client);
            // This mirrors SerializeAsXml's omissions: no anonymous hostname, empty strings, unset
            // group or RDP port. Readers must treat a missing property as that default.
            if (conn.HasHostname)
            {
                writer.WritePropertyName("Hostname");
                serializer.Serialize(writer, conn.Hostname);
            }
            if (!string.IsNullOrEmpty(conn.UserName))
            {
                writer.WritePropertyName("UserName");
                serializer.Serialize(writer, conn.UserName);
            }
            if (!string.IsNullOrEmpty(conn.Domain))
            {
                writer.WritePropertyName("Domain");
                serializer.Serialize(writer, conn.Domain);
            }
            if (!string.IsNullOrEmpty(conn.group))
            {
                writer.WritePropertyName("Group");
                serializer.Serialize(writer, conn.group);
            }
            if (Target.RDP != conn.LocalPort)
            {
                writer.WritePropertyName("LocalPort");
                serializer.Serialize(writer, (int)conn.LocalPort);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            WaitItem conn = new WaitItem();
            // Properties that are absent keep the defaults set by the constructor and field
            // initializers, including Settings = DateTime.Now.
            if (obj.TryGetValue("Client", out JToken client))    { conn.Client = client.ToObject<IpRange>(); }
            if (obj.TryGetValue("Hostname", out JToken host))    { conn.Hostname = (string)host; }
            if (obj.TryGetValue("UserName", out JToken user))    { conn.UserName = (string)user; }
            if (obj.TryGetValue("Domain", out JToken domain))    { conn.Domain = (string)domain; }
            if (obj.TryGetValue("Group", out JToken group))      { conn.group = (string)group; }
            // A non-integer token throws on the cast.
            if (obj.TryGetValue("LocalPort", out JToken port))   { conn.LocalPort = (Target)(int)port; }
            return conn;
        }

        public override bool CanConvert(Type objectType) => typeof(WaitItem).IsAssignableFrom(objectType);
    }
}

[JsonConverter(typeof(JsonConverterImpl))]
internal sealed class OnConnectionsChangedEventArgs : EventArgs
{
    //--- members ---
    public WaitItem[] AddedConnections;
    /// <summary>
    /// Unchanged is not written or read by JsonConverterImpl, so it is lost on round-trip.
    /// </summary>
    public Dictionary<string, string> Unchanged = new Dictionary<string, string>();

    //--- constructors ---
    public OnConnectionsChangedEventArgs(WaitItem[] addedConnections)
    {
        AddedConnections = addedConnections;
    }

    public OnConnectionsChangedEventArgs()
    {
    }

    //--- methods ---
    public string Serialize() => JsonConvert.SerializeObject(this);

    private class JsonConverterImpl : JsonConverter
    {
        //--- methods ---
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            OnConnectionsChangedEventArgs args = (OnConnectionsChangedEventArgs)value;
            writer.WriteStartObject();
            writer.WritePropertyName("AddedConnections");
            // A null array is written as JSON null. ReadJson then yields a null AddedConnections.
            serializer.Serialize(writer, args.AddedConnections);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            OnConnectionsChangedEventArgs evt = new OnConnectionsChangedEventArgs();
            // Each element goes through WaitItem's own converter, with the same omission defaults.
            if (obj.TryGetValue("AddedConnections", out JToken added)) { evt.AddedConnections = added.ToObject<WaitItem[]>(); }
            return evt;
        }

        public override bool CanConvert(Type objectType) => typeof(OnConnectionsChangedEventArgs).IsAssignableFrom(objectType);
    }
}
