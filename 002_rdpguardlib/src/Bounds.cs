/*
 * Two 32-bit ints packed with no padding, so the struct is exactly 8 bytes.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct Bounds
{
    public int Low;

    public int High;
}
