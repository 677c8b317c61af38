// Stand-in for 001's hidden-string table (accessor StringDecoder: dna, Decode, Get). The table itself
// is not in the repository; each string is a placeholder made from its number.
namespace Configuration
{
    internal static class StringDecoder
    {
        public static string dna(int id) => "s" + id;

        public static string Decode(int id) => "s" + id;

        public static string Get(int id) => "s" + id;
    }
}
