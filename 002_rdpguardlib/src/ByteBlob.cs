/*
 * Pairs a byte count with an unmanaged data pointer; ProviderDescriptor.ProviderData uses it.
 */
using System;

public partial struct ByteBlob
{
    public uint Size;

    public IntPtr Data;
}
