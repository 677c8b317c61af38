/*
 * Parses one tab-separated line into a record of category, index, title, timestamp, address range
 * and description, and formats a record back as text. Parse never throws: an empty or short line
 * gives a default record, and a failing field is logged, leaving earlier fields set and later ones
 * at their defaults.
 */
using System;

internal sealed class RecordLine
{
	public int Index;

	public ItemCategory Category = ItemCategory.Unknown;

	public string Title = string.Empty;

	public DateTime Timestamp = DateTime.MinValue;

	public IpAddressRange Level = IpAddressRange.Empty;

	public string Description = string.Empty;

	public ItemState Tag = ItemState.Unknown;

	public static readonly RecordLine Empty;

	private RecordLine()
	{
	}

	public static RecordLine Parse(string line)
	{
		RecordLine record = new RecordLine();
		if (string.IsNullOrEmpty(line))
		{
			return record;
		}
		try
		{
			string[] array = StringExtensions.SplitBy(line, '\t');
			// At least six fields are required; with five or fewer the default record is returned
			// without logging.
			if (array.Length <= 5)
			{
				return record;
			}
			record.Category = CategoryNames.Map[array[0].Trim('"')];
			record.Index = int.Parse(array[1]);
			record.Title = array[2];
			// Invariant culture keeps timestamp parsing independent of the machine's regional
			// settings.
			record.Timestamp = DateTime.Parse(array[3].Trim('"'), (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture);
			record.Level = IpAddressRange.Parse(array[4].Trim('"'));
			record.Description = array[5].Trim('"');
			// Any fields after the sixth are appended to Description with no separator and without
			// quote trimming.
			if (array.Length > 6)
			{
				for (int num = 6; num <= array.Length - 1; num++)
				{
					record.Description += array[num];
				}
			}
			// When SplitColons yields more than one part, the first part selects the Tag.
			string[] array2 = StringExtensions.SplitColons(record.Description);
			if (array2.Length > 1)
			{
				record.Tag = TransferModeOptions.Instance[array2[0]];
			}
		}
		catch (Exception ex)
		{
			Logger.Error(string.Format(StringTable.Get(7295), ex, line));
		}
		return record;
	}

	public override string ToString()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append(StringTable.Get(7355) + CategoryNames.Map[this.Category] + StringTable.Get(1044));
		stringBuilder.Append(string.Format(StringTable.Get(1046), this.Index));
		stringBuilder.Append(StringTable.Get(1029) + this.Title + StringTable.Get(1044));
		stringBuilder.Append(string.Format(StringTable.Get(1033), this.Timestamp));
		stringBuilder.Append(string.Format(StringTable.Get(2678), this.Level));
		stringBuilder.Append(StringTable.Get(2687) + this.Description + StringTable.Get(1044));
		stringBuilder.Append(StringTable.Get(2666) + TransferModeOptions.Instance[this.Tag] + StringTable.Get(1044));
		return stringBuilder.ToString();
	}

	static RecordLine()
	{
		RecordLine.Empty = new RecordLine();
	}
}
