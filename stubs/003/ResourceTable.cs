// Stand-in for the hidden-string table of 003 behind the accessor ResourceTable (ResourceTable.a). The table is
// not in the repository; each string is a placeholder made from its number.
internal static class ResourceTable
{
	public static string a(int id) => "s" + id;
}
