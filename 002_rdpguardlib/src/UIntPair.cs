/*
 * Two uint fields, each marshalled explicitly as a 4-byte unsigned value.
 */
using System.Runtime.InteropServices;

public struct UIntPair
{
    [MarshalAs(UnmanagedType.U4)]
    public uint First;

    [MarshalAs(UnmanagedType.U4)]
    public uint Second;
}
