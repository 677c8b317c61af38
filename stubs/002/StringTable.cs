// Stand-in for the hidden-string table of 002 (accessors StringTable.bj / StringTable.Get, also used as
// `using _ = StringTable` and `using static StringTable`). The real table is not in the repository; each
// call returns a placeholder made from its number ("s" + id). Nothing is decoded.
internal static class StringTable
{
    public static string bj(int id) => "s" + id;

    public static string Get(int id) => "s" + id;
}
