/// <summary>
/// Reads the remote desktop port from the registry, 3389 when it can't be read
/// </summary>
internal static class PortSettings
{
    private static readonly string PrimaryKeyPath = ResourceStrings.Lookup(7497);

    private static readonly string FallbackKeyPath = ResourceStrings.Lookup(7469);

    /// <summary>
    /// Zero means the port has not been read yet. A successful read stores the port here so later
    /// reads skip the registry.
    /// </summary>
    private static ushort cachedPort = 0;

    public static ushort Port
    {
        get
        {
            try
            {
                if (cachedPort == 0)
                {
                    // Registry.GetValue returns the 3389 default when the key exists but the value
                    // does not. It returns null when the key itself is missing, which is what
                    // sends the lookup on to the fallback path.
                    object value = Microsoft.Win32.Registry.GetValue(PrimaryKeyPath, ResourceStrings.Lookup(7482), (ushort)3389);

                    if (value == null)
                    {
                        value = Microsoft.Win32.Registry.GetValue(FallbackKeyPath, ResourceStrings.Lookup(7482), (ushort)3389);
                    }

                    // If parsing fails, both paths return null, or the value exceeds 65535,
                    // control lands in the catch. The result is 3389, which is not cached, so the
                    // next read tries again.
                    cachedPort = ushort.Parse(value.ToString());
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
