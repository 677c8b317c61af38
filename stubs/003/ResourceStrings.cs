// Stand-in for the hidden-string table of 003 (accessor ResourceStrings.Lookup). The table itself is
// not in the repository; each string is a placeholder made from its number.
internal static class ResourceStrings
{
	public static string Lookup(int id) => "s" + id;
}
