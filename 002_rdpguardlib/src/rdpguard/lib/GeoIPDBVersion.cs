/*
 * Lite is 0 and Max follows implicitly as 1; Unknown is -1.
 */
namespace rdpguard.lib
{
    public enum GeoIPDBVersion
    {
        Lite = 0,
        Max,
        Unknown = -1
    }
}
