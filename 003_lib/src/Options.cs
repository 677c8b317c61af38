using System;

/// <summary>
/// Flags of a blocked entry, one bit each in the order FlagExtensions.FlagNames lists them.
/// </summary>
[Flags]
public enum Options : int
{
    None = 0,
    AccessLen = 1,
    Blocked = 2,
    Silenced = 4,
    Firewalled = 8,
    Log = 16,
    Structured = 32,
    Windows = 64,
}
