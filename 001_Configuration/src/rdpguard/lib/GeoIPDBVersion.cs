/*
 * Lite is 0 and the default, Max is 1, Unknown is -1.
 */
namespace rdpguard.lib
{
    public enum GeoIPDBVersion
    {
        Lite,
        Max,
        Unknown = -1
    }
}
