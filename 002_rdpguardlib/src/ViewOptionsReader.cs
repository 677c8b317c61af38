/*
 * Decodes a Base64 UTF-8 XML string and reads only the required enabled element into a new
 * EmptyState. A null or empty input, text not starting with '<', or any exception, which is logged
 * with the input, gives false.
 */
using System;
using System.Text;
using System.Xml;

internal sealed class ViewOptionsReader
{
	public static bool TryParse(string encoded, out EmptyState settings)
	{
		bool result = default(bool);
		settings = new EmptyState();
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
				settings.IsEnabled = bool.Parse(documentElement[ViewOptionsReader.enabledKey].InnerText);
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

	private static readonly string enabledKey = StringTable.bj(55381);
}
