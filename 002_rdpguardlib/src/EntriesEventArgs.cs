/*
 * Carries an array of CacheEntry4 as event data and round-trips it as text: Render puts each
 * entry's Serialize output between a leading and a trailing string, and Parse rebuilds one entry
 * per root child node in the same order.
 */
using System;
using System.Linq;

internal sealed class EntriesEventArgs : EventArgs
{
	public CacheEntry4[] Entries;

	public EntriesEventArgs(CacheEntry4[] entries)
	{
		Entries = entries;
	}

	public string Render()
	{
		return StringTable.bj(59814) + string.Join(null, Entries.Select(b => b.Serialize()).ToArray()) + StringTable.bj(59810);
	}

	public static EntriesEventArgs Parse(string xml)
	{
		var source = SafeXmlDocument.FromXml(xml).RootChildNodes;
		return new EntriesEventArgs(source.Select(b => CacheEntry4.Deserialize(b.OuterXml)).ToArray());
	}
}
