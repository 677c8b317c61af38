// Stand-in for 001's second hidden-string accessor (StringLookup: Get, dna). The table is not in
// the repository; each string is a placeholder made from its number.
namespace Configuration
{
    internal static class StringLookup
    {
        public static string Get(int id) => "s" + id;

        public static string dna(int id) => "s" + id;
    }
}
