using System;
using System.Runtime.InteropServices;

// The records FirewallNative's calls pass to and get from the filtering engine, laid out as the
// native structures are.

/// <summary>
/// Filter (FWPM_FILTER0): a key, b display data, c flags, d provider key (pointer), e provider
/// data, f layer key, g sub-layer key, h weight, i condition count, j conditions, k action,
/// l context, m reserved, n id (given by the engine), o effective weight.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct x
{
    public Guid a;
    public t b;
    public m c;
    public IntPtr d;
    public ByteBlob e;
    public Guid f;
    public Guid g;
    public v h;
    public uint i;
    public IntPtr j;
    public FilterAction k;
    public FilterContext l;
    public IntPtr m;
    public ulong n;
    public v o;
}

/// <summary>
/// A filter's action (FWPM_ACTION0): the action type and the filter type or callout it names.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FilterAction
{
    public Category Type;
    public Guid Key;
}

/// <summary>
/// A filter's raw context or provider context key (one union).
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
internal struct FilterContext
{
    [FieldOffset(0)]
    public ulong Raw;
}

/// <summary>
/// Filter condition (FWPM_FILTER_CONDITION0): a field key, b match type, c value.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct aa
{
    public Guid a;
    public uint b;
    public FilterCondition c;
}

/// <summary>
/// Value (FWP_VALUE0): aif its type, b the value.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct v
{
    public StatusCode aif;
    public FilterCondition.ValueUnion b;
}

/// <summary>
/// Sub-layer (FWPM_SUBLAYER0): a key, b display data, c flags, d provider key (pointer), e provider
/// data, f weight.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ad
{
    public Guid a;
    public t b;
    public m c;
    public IntPtr d;
    public ByteBlob e;
    public ushort f;
}

/// <summary>
/// Display data (FWPM_DISPLAY_DATA0): a name, b description.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct t
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string a;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string b;
}

/// <summary>
/// Provider, sub-layer and filter flags: Persistent keeps the object across restarts.
/// </summary>
[Flags]
public enum m : uint
{
    None = 0,
    Persistent = 1
}

/// <summary>
/// Condition field keys: bf the IP protocol, bg the local port, RemoteAddress the remote address.
/// Match types: Equal, Range.
/// </summary>
internal static class c
{
    public static readonly Guid bf = new Guid("3971ef2b-623e-4f9a-8cb1-6e79b806b9a7");

    public static readonly Guid bg = new Guid("0c1ba1af-5765-453f-af22-a8f791ac775b");

    public static readonly Guid RemoteAddress = new Guid("b235ae9a-1d64-49b8-a44c-5ff3d9095045");

    public const uint Equal = 0;

    public const uint Range = 5;
}

/// <summary>
/// The names the firewall code reads a condition value by: aij the type, b the value.
/// </summary>
public partial struct FilterCondition
{
    public StatusCode aij => ValueType;

    public ValueUnion b => Value;

    /// <summary>
    /// The value members read by short name: aik the byte, b the 16-bit number, u the range
    /// pointer.
    /// </summary>
    public partial struct ValueUnion
    {
        public byte aik => ByteValue;

        public ushort b => UShortValue;

        public IntPtr u => PtrValue12;
    }
}

/// <summary>
/// The names the firewall code reads a byte blob by: a the size, b the data.
/// </summary>
public partial struct ByteBlob
{
    public uint a => Size;

    public IntPtr b => Data;
}
