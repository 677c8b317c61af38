/// <summary>
/// Parses text into distinct ints through one shared ListFormatter, keeping every token
/// int.TryParse accepts, zero and negatives included.
/// </summary>
internal static class IntListParser
{
	private static readonly ListFormatter<int> formatter = new ListFormatter<int>();

	public static int[] ParseInts(string text, int[] fallback)
	{
		return formatter.ParseList(text, fallback, (string A_1, out int A_2) => int.TryParse(A_1, out A_2), (int item) => true);
	}
}
