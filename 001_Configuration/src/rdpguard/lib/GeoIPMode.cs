/*
 * Deny is 0, so default(GeoIPMode) is Deny; Allow is 1.
 */
namespace rdpguard.lib
{
    public enum GeoIPMode
    {
        Deny,
        Allow,
        Unknown = -1
    }
}
