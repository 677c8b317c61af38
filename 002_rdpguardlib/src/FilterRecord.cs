/*
 * Lays out a filter record for native interop, with a key, flags, weight, condition count and
 * context pointer.
 */
using System;
using System.Runtime.InteropServices;

public struct FilterRecord
{
    public Guid FilterKey;

    public t DisplayData;

    public ProviderFlags Flags;

    [MarshalAs(UnmanagedType.U4)]
    public uint Weight;

    [MarshalAs(UnmanagedType.U4)]
    public uint ConditionCount;

    public IntPtr Context;

    /// <summary>
    /// Marshalled as a pointer to a UTF-16 string; Enabled marshals as a 4-byte Win32 BOOL.
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;

    [MarshalAs(UnmanagedType.Bool)]
    public bool Enabled;
}
