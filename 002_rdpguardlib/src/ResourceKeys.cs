using Microsoft.Win32;

static partial class ResourceKeys
{
    static readonly string primaryKeyPath = StringTable.bj(13174);
    static readonly string fallbackKeyPath = StringTable.bj(13224);
    static ushort cachedPort;

    public static ushort RdpPort
    {
        get
        {
            try
            {
                // 0 means not yet read; a stored 0 is read again on each call.
                if (cachedPort == 0)
                {
                    // GetValue returns null only when the key is missing, so the fallback is read
                    // just then.
                    var value = Registry.GetValue(primaryKeyPath, StringTable.bj(13747), (ushort)3389) ?? Registry.GetValue(fallbackKeyPath, StringTable.bj(13747), (ushort)3389);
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

    public static int ConnectionMode
    {
        get
        {
            try
            {
                return (int)(Registry.GetValue(primaryKeyPath, StringTable.bj(13800), 1) ?? Registry.GetValue(fallbackKeyPath, StringTable.bj(13800), 1));
            }
            catch
            {
            }
            // Both keys missing, or a value that is not an int.
            return -1;
        }
    }
}
