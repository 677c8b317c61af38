using System;
using System.Runtime.InteropServices;

/// <summary>
/// Reading native records: d copies a byte block, b reads a structure, a gives a structure's size.
/// </summary>
internal static class db
{
    public static byte[] d(IntPtr data, int size)
    {
        var bytes = new byte[size];
        if (size > 0 && data != IntPtr.Zero)
        {
            Marshal.Copy(data, bytes, 0, size);
        }
        return bytes;
    }

    public static T b<T>(IntPtr pointer) where T : struct => Marshal.PtrToStructure<T>(pointer);

    public static int a<T>() where T : struct => Marshal.SizeOf<T>();
}
