/*
 * Decodes a Base64 UTF-8 XML string into a ProviderState in the same way as the other readers. The
 * enabled element is required; mode, kind, ports, auto-start, rules, the Format data, layout and
 * host are optional. Ports are parsed from text with the ValueCodes array passed along, and rules
 * are built from the root's child elements. A fresh ProviderState is always assigned to the out
 * parameter. Any exception is logged and gives false, even after some fields have already been
 * set.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

internal sealed class PageSettingsReader
{
	public static bool TryParse(string encoded, out ProviderState settings)
	{
		bool result = default(bool);
		settings = new ProviderState();
		if (string.IsNullOrEmpty(encoded))
		{
			return false;
		}
		try
		{
			string xml = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
			if (xml[0] != '<')
			{
				result = false;
			}
			else
			{
				XmlElement documentElement = SafeXmlDocument.FromXml(xml).DocumentRoot;
				settings.IsEnabled = bool.Parse(documentElement[PageSettingsReader.enabledKey].InnerText);
				if (documentElement[PageSettingsReader.modeKey] != null)
				{
					settings.Mode = (ModeKind)int.Parse(documentElement[PageSettingsReader.modeKey].InnerText);
				}
				if (documentElement[PageSettingsReader.kindKey] != null)
				{
					settings.Kind = (Tristate)int.Parse(documentElement[PageSettingsReader.kindKey].InnerText);
				}
				if (documentElement[PageSettingsReader.portsKey] != null)
				{
					// ParseUShorts receives ValueCodes together with the port text; how that array
					// is used is decided inside ParseUShorts.
					settings.Ports = UShortListText.ParseUShorts(documentElement[PageSettingsReader.portsKey].InnerText, PageSettingsReader.ValueCodes);
				}
				if (documentElement[PageSettingsReader.autoStartKey] != null)
				{
					settings.AutoStart = bool.Parse(documentElement[PageSettingsReader.autoStartKey].InnerText);
				}
				if (documentElement[PageSettingsReader.rulesKey] != null)
				{
					// Each child node's text is parsed as an IpAddressRange. A single bad entry
					// throws, which fails the whole parse rather than skipping that entry.
					settings.Rules = documentElement[PageSettingsReader.rulesKey].ChildNodes.Cast<XmlNode>()
						.Select((XmlNode node) => node.InnerText)
						.Select((string text) => IpAddressRange.Parse(text))
						.ToArray<IpAddressRange>();
				}
				if (documentElement[StringTable.bj(57129)] != null)
				{
					// When this element is present, its whole OuterXml goes to FileInfoParser and
					// the two fallback elements below are ignored.
					settings.Format = FileInfoParser.ParseFileInfo(documentElement[StringTable.bj(57129)].OuterXml);
				}
				else
				{
					if (documentElement[PageSettingsReader.encodedTextKey] != null)
					{
						// The fallback element holds Base64 text of its own. Invalid Base64 here
						// throws and makes the whole result false.
						settings.Format.axc = Encoding.UTF8.GetString(Convert.FromBase64String(documentElement[PageSettingsReader.encodedTextKey].InnerText));
					}
					if (documentElement[PageSettingsReader.textKey] != null)
					{
						settings.Format.axb = documentElement[PageSettingsReader.textKey].InnerText;
					}
				}
				if (documentElement[PageSettingsReader.layoutKey] != null)
				{
					settings.Kind5 = (LayoutMode)int.Parse(documentElement[PageSettingsReader.layoutKey].InnerText);
				}
				if (documentElement[PageSettingsReader.hostKey] != null)
				{
					// As with the other readers, only one host element is read and wrapped in a
					// one-item array.
					settings.Hosts = new string[]
					{
						documentElement[PageSettingsReader.hostKey].InnerText
					};
				}
				result = true;
			}
		}
		catch (Exception ex)
		{
			Logger.j(string.Format("PreLogon: issue with blocking nonexistent usernames: parsing parameters \"{0}\"\r\n{1}", encoded, ex));
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Public and static readonly, so the array reference cannot be replaced, but its single
	/// element can still be changed.
	/// </summary>
	public static readonly ushort[] ValueCodes = new ushort[]
	{
		110
	};

	private static readonly string enabledKey = StringTable.bj(51038);

	private static readonly string portsKey = StringTable.bj(50985);

	private static readonly string modeKey = StringTable.bj(56729);

	private static readonly string autoStartKey = StringTable.bj(56531);

	private static readonly string rulesKey = StringTable.bj(56718);

	private static readonly string kindKey = StringTable.bj(51032);

	private static readonly string encodedTextKey = StringTable.bj(51046);

	private static readonly string textKey = StringTable.bj(56636);

	private static readonly string layoutKey = StringTable.bj(51043);

	private static readonly string hostKey = StringTable.bj(56494);
}
