/*
 * Deny is 0, making it the default; Allow implicitly takes 1.
 */
namespace rdpguard.lib
{
    public enum GeoIPMode
    {
        Deny = 0,
        Allow,
        Unknown = -1
    }
}
