namespace rdpguard.lib
{
    public enum GeoIPDBVersion : int
    {
        Lite = 0,
        Max = 1,
        Unknown = -1,
    }

    public enum GeoIPMode : int
    {
        Deny = 0,
        Allow = 1,
        Unknown = -1,
    }

    public enum PortsMode : int
    {
        AllPorts = 0,
        AllExceptSelected = 1,
        SelectedOnly = 2,
        Unknown = -1,
    }
}
