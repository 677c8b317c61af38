// Stand-in for the hidden-string table of 003 behind the accessor Resources (Resources.GetString, Resources.a). The table is
// not in the repository; each string is a placeholder made from its number.
internal static class Resources
{
	public static string GetString(int id) => "s" + id;

	public static string a(int id) => "s" + id;
}
