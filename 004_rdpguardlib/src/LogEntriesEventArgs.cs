/*
 * Carries a batch of LogEntry objects as event data and turns the batch into one text by putting
 * each entry's Serialize output, with no separator, between two resource strings; FromXmlList
 * parses such a text and rebuilds an entry from each root node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

public class LogEntriesEventArgs : EventArgs
{
	public LogEntry[] Entries;

	public LogEntriesEventArgs(LogEntry[] entries)
	{
		this.Entries = entries;
	}

	/// <summary>
	/// Wraps a single entry in a one-element array, so consumers always read Entries the same way.
	/// </summary>
	public LogEntriesEventArgs(LogEntry entry)
	{
		this.Entries = new LogEntry[]
		{
			entry
		};
	}

	public string ToText()
	{
		string text = ResourceStringTable.GetString(28198);
		IEnumerable<LogEntry> entries = this.Entries;
		return text + string.Join(null, entries.Select(entry => entry.Serialize())) + ResourceStringTable.GetString(28202);
	}

	public static LogEntriesEventArgs FromXmlList(string xml)
	{
		IEnumerable<XmlNode> nodes = XmlLoader.FromXml(xml).RootNodes;
		return new LogEntriesEventArgs(nodes.Select(node => LogEntry.FromXml(node.OuterXml)).ToArray<LogEntry>());
	}
}
