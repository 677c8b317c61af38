using System;
using System.Linq;
using System.Text;
using System.Xml;

internal sealed class ProfileParser
{
	/// <summary>
	/// Passed to ParseUShorts with the port list text.
	/// </summary>
	public static readonly UInt16[] PortCodes = { 5060 };
	private static readonly String EnabledKey = StringTable.bj(52519);
	private static readonly String PortsKey = StringTable.bj(52402);
	private static readonly String AutoStartKey = StringTable.bj(52524);
	private static readonly String RulesKey = StringTable.bj(52513);
	private static readonly String KindKey = StringTable.bj(52527);
	private static readonly String ValueKey = StringTable.bj(52671);
	private static readonly String EncodedValueKey = StringTable.bj(52583);
	private static readonly String NameKey = StringTable.bj(52411);

	/// <summary>
	/// Same contract as the settings parser: false on empty, non-XML or failed parse, with f always
	/// assigned. The enabled element is required; every other element is optional.
	/// </summary>
	public static Boolean TryParseProfile(String text, out SipTransport f)
	{
		f = new SipTransport();
		if (String.IsNullOrEmpty(text)) return false;
		try
		{
			var xml = Convert.FromBase64String(text);
			var s = Encoding.UTF8.GetString(xml);
			if ('<' != s[0])
				return false;
			XmlElement doc = SafeXmlDocument.FromXml(s).DocumentRoot;
			f.IsEnabled = Boolean.Parse(doc[EnabledKey].InnerText);
			if (doc[KindKey] != null)
				f.Kind = (Tristate)Int32.Parse(doc[KindKey].InnerText);
			if (doc[PortsKey] != null)
				f.Ports = UShortListText.ParseUShorts(doc[PortsKey].InnerText, PortCodes);
			if (doc[AutoStartKey] != null)
				f.AutoStart = Boolean.Parse(doc[AutoStartKey].InnerText);
			if (doc[RulesKey] != null)
				f.Rules = doc[RulesKey].ChildNodes.Cast<XmlNode>()
					.Select(n => n.InnerText)
					.Select(t => IpAddressRange.Parse(t))
					.ToArray();
			// A nested element takes precedence; otherwise the loose value and name elements are
			// read into the existing Format.
			if (doc[StringTable.bj(56542)] != null)
			{
				f.Format = FileInfoParser.ParseFileInfo(doc[StringTable.bj(56542)].OuterXml);
			}
			else
			{
				// The base64 value wins over the plain value when both are present.
				if (doc[EncodedValueKey] != null)
					f.Format.Value = Encoding.UTF8.GetString(Convert.FromBase64String(doc[EncodedValueKey].InnerText));
				else if (doc[ValueKey] != null)
					f.Format.Value = doc[ValueKey].InnerText;
				if (doc[NameKey] != null)
					f.Format.Name = doc[NameKey].InnerText;
			}
		}
		catch (Exception e)
		{
			Logger.j(String.Format(StringTable.bj(53093), text, e));
			return false;
		}
		return true;
	}
}
