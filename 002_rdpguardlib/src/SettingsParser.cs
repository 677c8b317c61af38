using System;
using System.Xml;

internal sealed class SettingsParser
{
	/// <summary>
	/// Returns false on empty input, on text that does not start with '&lt;' once decoded, or on
	/// any decode or parse failure; settings is always assigned, so callers get defaults on
	/// failure.
	/// </summary>
	public static Boolean TryParseSettings(String text, out ClientSettings settings)
	{
		settings = new ClientSettings();
		if (String.IsNullOrEmpty(text))
			return false;
		try
		{
			var xml = Convert.FromBase64String(text);
			var s = System.Text.Encoding.UTF8.GetString(xml);
			// An empty decoded string makes s[0] throw, which the catch turns into a false result.
			if ('<' != s[0])
				return false;
			XmlElement doc = SafeXmlDocument.FromXml(s).DocumentRoot;
			if (doc[StringTable.bj(53026)] != null)
				settings.IsEnabled = Boolean.Parse(doc[StringTable.bj(53026)].InnerText);
			if (doc[StringTable.bj(52724)] != null)
				settings.z = Boolean.Parse(doc[StringTable.bj(52724)].InnerText);
			if (doc[StringTable.bj(52729)] != null)
				settings.aa = doc[StringTable.bj(52729)].InnerText;
			if (doc[StringTable.bj(52718)] != null)
				((SettingsBase)settings).Hosts = StringExtensions.SplitByString(doc[StringTable.bj(52718)].InnerText, StringTable.bj(51731));
		}
		catch (Exception e)
		{
			// The log line includes the raw base64 input alongside the exception.
			Logger.j(String.Format(StringTable.bj(51754), text, e));
			return false;
		}
		return true;
	}
}
