using System;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

// Readers of the v2 settings text of five option slots. Like the other slots' readers (SettingsParser,
// DetailParser, ...) they read base64 XML; the element names of these five are not in the source
// tree, so they read each field under the key its settings type stores it with.

internal abstract partial class SettingsBase
{
    /// <summary>
    /// One element per field, a list as one child element per item. The enabled flag is required, the
    /// other common fields are optional; the type's own fields are read as its ReadFields reads them,
    /// so a field it requires must be there too. False on empty, non-XML or unparsable text.
    /// </summary>
    internal bool ReadLegacyText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        try
        {
            var xml = Encoding.UTF8.GetString(Convert.FromBase64String(text));
            if ('<' != xml[0])
                return false;
            var json = new JObject();
            foreach (var element in SafeXmlDocument.FromXml(xml).DocumentRoot.ChildNodes.OfType<XmlElement>())
            {
                var items = element.ChildNodes.OfType<XmlElement>().Select(x => x.InnerText).ToArray();
                json[element.Name] = items.Length > 0 ? new JArray(items) : (JToken)element.InnerText;
            }
            IsEnabled = (bool)json[IsEnabledKey];
            if (json[ModeKey] != null)
                Mode = (ModeKind)(int)json[ModeKey];
            if (json[KindKey] != null)
                Kind = (Tristate)(int)json[KindKey];
            if (json[PortsKey] != null)
                Ports = json[PortsKey].ToObject<ushort[]>();
            if (json[AutoStartKey] != null)
                AutoStart = (bool)json[AutoStartKey];
            if (json[RulesKey] != null)
                Rules = json[RulesKey].Select(x => IpAddressRange.Parse((string)x)).ToArray();
            if (json[UseDefaultHostsKey] != null)
                UseDefaultHosts = (bool)json[UseDefaultHostsKey];
            if (json[HostsKey] != null)
                Hosts = json[HostsKey].ToObject<string[]>();
            ReadFields(json);
        }
        catch (Exception e)
        {
            Logger.j(string.Format("v2 settings: issue while parsing \"{0}\"\r\n{1}", text, e));
            return false;
        }
        return true;
    }
}

internal static class PageEntryParser
{
    public static bool TryParsePage(string text, out ServiceSettings settings)
    {
        settings = new ServiceSettings();
        return settings.ReadLegacyText(text);
    }
}

internal static class SessionEntryParser
{
    public static bool TryParseSession(string text, out FlagSettings settings)
    {
        settings = new FlagSettings();
        return settings.ReadLegacyText(text);
    }
}

internal static class SettingsEntryParser
{
    public static bool TryParseSettings(string text, out FilterSettings settings)
    {
        settings = new FilterSettings();
        return settings.ReadLegacyText(text);
    }
}

internal static class ItemEntryParser
{
    public static bool TryParseItem(string text, out ItemOptions settings)
    {
        settings = new ItemOptions();
        return settings.ReadLegacyText(text);
    }
}

internal static class ListEntryParser
{
    public static bool TryParseList(string text, out KeymapSnapshot settings)
    {
        settings = new KeymapSnapshot();
        return settings.ReadLegacyText(text);
    }
}
