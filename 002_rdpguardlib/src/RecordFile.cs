/*
 * Parses each line from GetLines into a RecordLine, keeping file order; empty or short lines yield
 * default records.
 */
using System;
using System.Linq;

internal sealed class RecordFile : FileLineCache
{
	public RecordFile(string path)
		: base(path)
	{
	}

	public RecordLine[] LoadRecords()
	{
		string[] source = this.GetLines();
		Func<string, RecordLine> selector = line => RecordLine.Parse(line);
		return Enumerable.ToArray(Enumerable.Select(source, selector));
	}
}
