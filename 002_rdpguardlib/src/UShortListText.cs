/// <summary>
/// Formats and parses ushort lists through one shared ListFormatter. Parsing drops zero and
/// anything ushort.TryParse refuses: tokens 0, 80 and 70000 give [80], and if none remain the
/// fallback is returned.
/// </summary>
static class UShortListText
{
	private static readonly ListFormatter<ushort> formatter = new ListFormatter<ushort>();

	public static string ToText(ushort[] values)
	{
		return formatter.Join(values);
	}

	public static string ToCsv(ushort[] values)
	{
		return formatter.FormatList(values, StringTable.bj(57099), StringTable.bj(57136));
	}

	public static ushort[] ParseUShorts(string text, ushort[] fallback = null)
	{
		return formatter.ParseList(text, fallback, (string A_1, out ushort A_2) => ushort.TryParse(A_1, out A_2), (ushort item) => item != 0);
	}
}
