/*
 * Implicit numbering gives AllPorts 0, AllExceptSelected 1, SelectedOnly 2; Unknown is -1.
 */
namespace rdpguard.lib
{
    public enum PortsMode
    {
        AllPorts = 0,
        AllExceptSelected,
        SelectedOnly,
        Unknown = -1
    }
}
