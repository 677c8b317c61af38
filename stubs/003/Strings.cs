// Stand-in for the hidden-string table of 003 behind the accessor Strings (Strings.a, Strings.Get). The table is
// not in the repository; each string is a placeholder made from its number.
internal static class Strings
{
	public static string a(int id) => "s" + id;

	public static string Get(int id) => "s" + id;
}
