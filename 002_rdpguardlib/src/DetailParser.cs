using System;
using System.Xml;

internal sealed class DetailParser
{
	/// <summary>
	/// All elements are optional; false only on empty input, input not starting with '&lt;', or a
	/// parse error.
	/// </summary>
	public static Boolean TryParseDetails(String text, out DetailRecord f)
	{
		f = new DetailRecord();
		if (String.IsNullOrEmpty(text))
			return false;
		try
		{
			var xml = Convert.FromBase64String(text);
			var s = System.Text.Encoding.UTF8.GetString(xml);
			if ('<' != s[0])
				return false;
			XmlElement doc = SafeXmlDocument.FromXml(s).DocumentRoot;
			if (doc[StringTable.bj(55803)] != null)
				f.IsEnabled = Boolean.Parse(doc[StringTable.bj(55803)].InnerText);
			if (doc[StringTable.bj(55776)] != null)
				f.z = Boolean.Parse(doc[StringTable.bj(55776)].InnerText);
			if (doc[StringTable.bj(50709)] != null)
				f.aa = doc[StringTable.bj(50709)].InnerText;
		}
		catch (Exception e)
		{
			Logger.j(String.Format(StringTable.bj(50714), text, e));
			return false;
		}
		return true;
	}
}
