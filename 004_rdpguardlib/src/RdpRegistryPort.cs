/*
 * Reads the RDP listening port from the registry and caches it, trying the WinStations RDP-Tcp key
 * first and the Wds tcp key second, with 3389 as the fallback.
 */
using Microsoft.Win32;

internal static class RdpRegistryPort
{
  private static readonly string SERVER_REGISTRY_PATH = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Terminal Server\\WinStations\\RDP-Tcp";
  private static readonly string WS_SERVER_REGISTRY_PATH = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Terminal Server\\Wds\\rdpwd\\Tds\\tcp";
  private static ushort cachedPort;

  public static ushort Port
  {
    get
    {
      try
      {
        // Zero means not yet read, so a stored port of 0 is read again on each call. Any registry
        // or parse error returns 3389 without caching it.
        if ((int)cachedPort == 0)
        {
          object obj = Registry.GetValue(RdpRegistryPort.SERVER_REGISTRY_PATH, "PortNumber", (ushort)3389);
          if (obj == null)
            obj = Registry.GetValue(RdpRegistryPort.WS_SERVER_REGISTRY_PATH, "PortNumber", (ushort)3389);
          cachedPort = ushort.Parse(obj.ToString());
        }
        return cachedPort;
      }
      catch
      {
      }
      return 3389;
    }
  }
}
