namespace Configuration;
public enum IpVersion
{
    /// <summary>
    /// IPv4 is 1 and IPv6 is 2; zero, the default value, is Any (both).
    /// </summary>
    Any = 0,
    IPv4 = 1,
    IPv6,
    Unknown = -1
}
