using System;

internal sealed class FileInfoParser
{
	/// <summary>
	/// Name and Value elements are required and throw when absent; a missing Mode element yields
	/// zero flags.
	/// </summary>
	public static ConfigEntry ParseFileInfo(String x)
	{
		var doc = SafeXmlDocument.FromXml(x).DocumentRoot;
		var mc = new ConfigEntry()
		{
			Name = doc[StringTable.bj(56471)].InnerText,
			Value = doc[StringTable.bj(56482)].InnerText,
			Mode = (AccessFlags)(doc[StringTable.bj(56492)] == null ? 0 : int.Parse(doc[StringTable.bj(56492)].InnerText)),
		};
		return mc;
	}
}
