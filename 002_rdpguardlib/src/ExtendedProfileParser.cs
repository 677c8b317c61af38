using System;
using System.Linq;
using System.Text;
using System.Xml;

internal sealed class ExtendedProfileParser
{
	/// <summary>
	/// Passed to ParseUShorts with the port list text.
	/// </summary>
	public static readonly UInt16[] PortCodes = { 25 };
	private static readonly String EnabledKey = StringTable.bj(51353);
	private static readonly String PortsKey = StringTable.bj(51360);
	private static readonly String ModeKey = StringTable.bj(51440);
	private static readonly String AutoStartKey = StringTable.bj(51477);
	private static readonly String RulesKey = StringTable.bj(51445);
	private static readonly String KindKey = StringTable.bj(51402);
	private static readonly String ValueKey = StringTable.bj(51434);
	private static readonly String EncodedValueKey = StringTable.bj(51376);
	private static readonly String NameKey = StringTable.bj(51472);
	private static readonly String ClassKey = StringTable.bj(51397);
	private static readonly String HostKey = StringTable.bj(51429);

	/// <summary>
	/// Like the profile parser, plus mode, class, host and a flag set. The enabled element is
	/// required; a missing one throws and yields false.
	/// </summary>
	public static Boolean TryParseExtendedProfile(String text, out TrackerSettings f)
	{
		f = new TrackerSettings();
		if (String.IsNullOrEmpty(text)) return false;
		try
		{
			var xml = Convert.FromBase64String(text);
			var s = Encoding.UTF8.GetString(xml);
			if ('<' != s[0])
				return false;
			XmlElement doc = SafeXmlDocument.FromXml(s).DocumentRoot;
			f.IsEnabled = Boolean.Parse(doc[EnabledKey].InnerText);
			if (doc[ModeKey] != null)
				f.Mode = (ModeKind)Int32.Parse(doc[ModeKey].InnerText);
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
			// A nested element takes precedence; otherwise the loose value and name elements fill
			// the existing Format.
			if (doc[StringTable.bj(52666)] != null)
			{
				f.Format = FileInfoParser.ParseFileInfo(doc[StringTable.bj(52666)].OuterXml);
			}
			else
			{
				if (doc[EncodedValueKey] != null)
					f.Format.Value = Encoding.UTF8.GetString(Convert.FromBase64String(doc[EncodedValueKey].InnerText));
				else if (doc[ValueKey] != null)
					f.Format.Value = doc[ValueKey].InnerText;
				if (doc[NameKey] != null)
					f.Format.Name = doc[NameKey].InnerText;
			}
			if (doc[ClassKey] != null)
				f.Kind4 = (ProfileClass)Int32.Parse(doc[ClassKey].InnerText);
			// Only one host is read here, replacing any existing list with a one-item array.
			if (doc[HostKey] != null)
				((SettingsBase)f).Hosts = new String[] { doc[HostKey].InnerText };
			// Every flag inside this element is required; a missing one throws and fails the whole
			// parse.
			if (doc[StringTable.bj(52655)] != null)
				f.Payload = FlagSetParser.ParseFlagSet(doc[StringTable.bj(52655)].OuterXml);
		}
		catch (Exception e)
		{
			Logger.j(String.Format(StringTable.bj(52095), text, e));
			return false;
		}
		return true;
	}
}
