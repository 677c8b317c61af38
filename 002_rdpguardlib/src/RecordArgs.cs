using System;

internal class RecordArgs : EventArgs
{
    /// <summary>
    /// Defaults to IpAddressRange.Empty rather than null.
    /// </summary>
    internal IpAddressRange Kind = IpAddressRange.Empty;
}
