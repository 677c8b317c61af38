/*
 * AllPorts 0 (the default), AllExceptSelected 1, SelectedOnly 2, Unknown -1.
 */
namespace rdpguard.lib
{
    public enum PortsMode
    {
        AllPorts,
        AllExceptSelected,
        SelectedOnly,
        Unknown = -1
    }
}
