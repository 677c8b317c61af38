/*
 * Names blocking methods; no member is zero, so default(BlockMethod) matches none of them.
 */
namespace rdpguard_lib
{
    public enum BlockMethod
    {
        Firewall = 1,
        IpSec = 2,
        Unknown = -1
    }
}
