// Stand-in for the hidden-string accessor DotNetCodeDecrypt.P.l used by rdpguard_ui. The strings are
// encoded and their key is not in the repository; each value is a placeholder made from its argument.
internal static class DotNetCodeDecrypt
{
    internal static class P
    {
        public static string l(string id) => "s" + id;
    }
}
