using System;
using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke declarations for the Windows Filtering Platform user-mode client library.
/// </summary>
internal static partial class FirewallNative
{
#if !HOST_STANDINS
    /// <summary>
    /// Frees memory the engine returned through an out pointer, such as the results of the GetByKey
    /// and Enum calls.
    /// </summary>
    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern void FwpmFreeMemory0(ref IntPtr memory);

    /// <summary>
    /// Opens a session; the returned handle must be released with FwpmEngineClose0.
    /// </summary>
    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmEngineOpen0([MarshalAs(UnmanagedType.LPWStr)] string serverName, SessionTimeout authnService, IntPtr authIdentity, IntPtr session, out IntPtr engineHandle);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmEngineClose0(IntPtr engineHandle);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmProviderAdd0(IntPtr engineHandle, ref ProviderDescriptor provider, IntPtr securityDescriptor);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmProviderGetByKey0(IntPtr engineHandle, ref Guid key, out IntPtr provider);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmProviderDeleteByKey0(IntPtr engineHandle, ref Guid key);

    /// <summary>
    /// On success the engine assigns the filter a runtime id, which FwpmFilterDeleteById0 later
    /// takes.
    /// </summary>
    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    internal static extern EngineStatus FwpmFilterAdd0(IntPtr engineHandle, ref x filter, IntPtr securityDescriptor, out ulong id);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    internal static extern EngineStatus FwpmFilterDeleteById0(IntPtr engineHandle, ulong id);

    /// <summary>
    /// Every enum handle created here must be freed with the matching DestroyEnumHandle call on the
    /// same engine handle.
    /// </summary>
    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmFilterCreateEnumHandle0(IntPtr engineHandle, IntPtr enumTemplate, out IntPtr enumHandle);

    /// <summary>
    /// Entries are engine-allocated and must be released with FwpmFreeMemory0; fewer than requested
    /// may be returned.
    /// </summary>
    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmFilterEnum0(IntPtr engineHandle, IntPtr enumHandle, uint numEntriesRequested, out IntPtr entries, out uint numEntriesReturned);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmFilterDestroyEnumHandle0(IntPtr engineHandle, IntPtr enumHandle);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmSubLayerAdd0(IntPtr engineHandle, ref ad subLayer, IntPtr securityDescriptor);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmSubLayerGetByKey0(IntPtr engineHandle, ref Guid key, out IntPtr subLayer);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmSubLayerDeleteByKey0(IntPtr engineHandle, ref Guid key);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmSubLayerCreateEnumHandle0(IntPtr engineHandle, IntPtr enumTemplate, out IntPtr enumHandle);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmSubLayerEnum0(IntPtr engineHandle, IntPtr enumHandle, uint numEntriesRequested, out IntPtr entries, out uint numEntriesReturned);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmSubLayerDestroyEnumHandle0(IntPtr engineHandle, IntPtr enumHandle);

    /// <summary>
    /// Changes made after this call take effect only once FwpmTransactionCommit0 succeeds.
    /// </summary>
    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmTransactionBegin0(IntPtr engineHandle, uint flags);

    [DllImport("FWPUCLNT.DLL", CharSet = CharSet.Unicode)]
    public static extern EngineStatus FwpmTransactionCommit0(IntPtr engineHandle);
#endif
}
