/*
 * Passed by ref to FwpmProviderAdd0; ServiceName marshals as a UTF-16 string pointer.
 */
using System;
using System.Runtime.InteropServices;

public struct ProviderDescriptor
{
    public Guid ProviderKey;

    public t DisplayData;

    public m Flags;

    public ByteBlob ProviderData;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string ServiceName;
}
