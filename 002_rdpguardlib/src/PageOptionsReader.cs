/*
 * Turns a Base64 string into a ScanSettings object. The string is decoded as UTF-8 text that must
 * begin with '<' and is then read as XML. The element under enabledKey is required; the report,
 * default-hosts, account, host and mode elements are optional and are set only when present. A new
 * ScanSettings is assigned to the out parameter in every case. Any exception is logged together
 * with the input and gives false.
 */
using System;
using System.Text;
using System.Xml;

internal sealed class PageOptionsReader
{
	public static bool TryParse(string encoded, out ScanSettings settings)
	{
		bool result = default(bool);
		settings = new ScanSettings();
		if (string.IsNullOrEmpty(encoded))
		{
			return false;
		}
		try
		{
			string xml = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
			// If the decoded text is empty, indexing it throws, and the catch below turns that
			// into false.
			if (xml[0] != '<')
			{
				result = false;
			}
			else
			{
				XmlElement documentElement = SafeXmlDocument.FromXml(xml).DocumentRoot;
				// If this element is missing, the indexer returns null and the access throws, so
				// the whole parse fails instead of defaulting IsEnabled.
				settings.IsEnabled = bool.Parse(documentElement[PageOptionsReader.enabledKey].InnerText);
				if (documentElement[PageOptionsReader.reportKey] != null)
				{
					settings.ReportEnabled = bool.Parse(documentElement[PageOptionsReader.reportKey].InnerText);
				}
				if (documentElement[PageOptionsReader.defaultHostsKey] != null)
				{
					settings.UseDefaultHosts = bool.Parse(documentElement[PageOptionsReader.defaultHostsKey].InnerText);
				}
				if (documentElement[PageOptionsReader.accountKey] != null)
				{
					settings.AccountName = documentElement[PageOptionsReader.accountKey].InnerText;
				}
				if (documentElement[PageOptionsReader.hostKey] != null)
				{
					// Only one host element is read, so Hosts always holds exactly one entry.
					settings.Hosts = new string[]
					{
						documentElement[PageOptionsReader.hostKey].InnerText
					};
				}
				if (documentElement[PageOptionsReader.modeKey] != null)
				{
					// The integer is cast to OptionKind without a range check: "2" becomes
					// (OptionKind)2 even if no such member exists.
					settings.Mode2 = (OptionKind)int.Parse(documentElement[PageOptionsReader.modeKey].InnerText);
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

	private static readonly string enabledKey = StringTable.bj(55674);

	private static readonly string reportKey = StringTable.bj(55651);

	private static readonly string defaultHostsKey = StringTable.bj(55649);

	private static readonly string accountKey = StringTable.bj(55661);

	private static readonly string hostKey = StringTable.bj(55734);

	private static readonly string modeKey = StringTable.bj(55728);
}
