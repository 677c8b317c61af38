using System;

internal sealed class FlagSetParser
{
	public bool IsEnabled = true;
	public bool IsVisible = true;
	public bool IsLocked = true;
	public bool IsHidden = true;
	public bool IsCached = true;
	public bool IsShared = true;
	public bool IsPersistent = true;

	/// <summary>
	/// Every flag element must be present and hold "true" or "false" in any case, or Boolean.Parse
	/// throws.
	/// </summary>
	public static FeatureFlags ParseFlagSet(String x)
	{
		var doc = SafeXmlDocument.FromXml(x).DocumentRoot;
		return new FeatureFlags()
		{
			ShowHeader = Boolean.Parse(doc[StringTable.bj(55383)].InnerText),
			ShowAuthor = Boolean.Parse(doc[StringTable.bj(55461)].InnerText),
			ShowDates = Boolean.Parse(doc[StringTable.bj(55612)].InnerText),
			ShowSizes = Boolean.Parse(doc[StringTable.bj(55585)].InnerText),
			ShowCounts = Boolean.Parse(doc[StringTable.bj(55638)].InnerText),
			ShowNotes = Boolean.Parse(doc[StringTable.bj(55745)].InnerText),
			ShowLinks = Boolean.Parse(doc[StringTable.bj(55798)].InnerText),
		};
	}
}
