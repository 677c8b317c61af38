using System.Collections.Generic;

namespace Configuration
{
    /// <summary>
    /// Addresses whose information link was opened in this session, so their rows show as visited.
    /// </summary>
    internal static class RecentItemStore
    {
        private static readonly HashSet<string> items = new HashSet<string>();

        public static void Add(IpRange range)
        {
            lock (items)
                items.Add(range.ToString());
        }

        public static bool Contains(IpRange range)
        {
            lock (items)
                return items.Contains(range.ToString());
        }
    }
}
