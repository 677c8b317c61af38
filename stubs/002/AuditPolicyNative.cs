// Stand-ins for the advapi32 audit-policy calls of AuditPolicy (AuditQuerySystemPolicy,
// AuditSetSystemPolicy, AuditFree) and the token calls of da that enable the audit privilege
// (GetCurrentProcess, OpenProcessToken, LookupPrivilegeValue, AdjustTokenPrivileges, CloseHandle),
// used when HOST_STANDINS is defined.
// - The system audit policy is one JSON file, auditpolicy.json in the settings folder (SERVICE_HOME):
//   each subcategory GUID with its auditing bits (1 success, 2 failure). Every call reads the file,
//   so a policy set by one process is read back by any later one.
// - Setting takes POLICY_AUDIT_EVENT_* values: 0 leaves a subcategory unchanged, 4 (none) clears
//   it, success and failure bits replace it. A subcategory never set reads as no auditing.
// - Reading or setting the policy needs SeSecurityPrivilege enabled in the process token
//   (ERROR_PRIVILEGE_NOT_HELD otherwise). Only root's token holds it (root counts as an
//   administrator, as in WindowsIdentity.cs); for other users AdjustTokenPrivileges enables nothing
//   and leaves ERROR_NOT_ALL_ASSIGNED.
#if HOST_STANDINS
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

internal static partial class da
{
    /// <summary>
    /// The privileges this stand-in knows by name, with their Windows LUIDs.
    /// </summary>
    private static readonly Dictionary<string, long> Privileges = new Dictionary<string, long> { { "SeSecurityPrivilege", 8 } };

    private static readonly HashSet<long> Enabled = new HashSet<long>();

    private static readonly IntPtr ProcessToken = new IntPtr(0x7000);

    internal static bool IsEnabled(long luid)
    {
        lock (Enabled)
        {
            return Enabled.Contains(luid);
        }
    }

    /// <summary>
    /// The pseudo handle of the current process, as on Windows.
    /// </summary>
    private static IntPtr GetCurrentProcess() => new IntPtr(-1);

    private static bool CloseHandle(IntPtr handle) => handle == ProcessToken;

    private static bool OpenProcessToken(IntPtr process, uint access, out IntPtr token)
    {
        token = process == new IntPtr(-1) ? ProcessToken : IntPtr.Zero;
        NativeLibc.SetLastError(token == IntPtr.Zero ? 6 : 0); // ERROR_INVALID_HANDLE
        return token != IntPtr.Zero;
    }

    private static bool LookupPrivilegeValue(string system, string name, out long luid)
    {
        luid = 0;
        bool known = system == null && Privileges.TryGetValue(name ?? string.Empty, out luid);
        NativeLibc.SetLastError(known ? 0 : 1313); // ERROR_NO_SUCH_PRIVILEGE
        return known;
    }

    private static bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivilege state, int length, IntPtr previous, IntPtr returnLength)
    {
        if (token != ProcessToken)
        {
            NativeLibc.SetLastError(6);
            return false;
        }
        bool held;
        using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
        {
            held = new System.Security.Principal.WindowsPrincipal(identity).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        lock (Enabled)
        {
            if (disableAll)
                Enabled.Clear();
            else if (held && (state.Attributes & 2) != 0)
                Enabled.Add(state.Luid);
            else if (held)
                Enabled.Remove(state.Luid);
        }
        NativeLibc.SetLastError(held || disableAll ? 0 : 1300); // ERROR_NOT_ALL_ASSIGNED
        return true;
    }
}

internal sealed partial class AuditPolicy
{
    private static readonly object FileLock = new object();

    private static string StoreFile => Path.Combine(SecureFileOps.AppDataRoot, "auditpolicy.json");

    private static Dictionary<Guid, uint> Load()
    {
        return File.Exists(StoreFile) ? JsonConvert.DeserializeObject<Dictionary<Guid, uint>>(File.ReadAllText(StoreFile)) : new Dictionary<Guid, uint>();
    }

    /// <summary>
    /// False with ERROR_PRIVILEGE_NOT_HELD unless the audit privilege is enabled.
    /// </summary>
    private static bool PrivilegeHeld()
    {
        bool held = da.IsEnabled(8);
        NativeLibc.SetLastError(held ? 0 : 1314);
        return held;
    }

    /// <summary>
    /// One subcategory per call (the count the code passes).
    /// </summary>
    private static bool QuerySystemPolicy(ref Guid guid, uint PolicyCount, out IntPtr pAuditPolicy)
    {
        pAuditPolicy = IntPtr.Zero;
        if (PolicyCount != 1)
        {
            NativeLibc.SetLastError(87); // ERROR_INVALID_PARAMETER
            return false;
        }
        if (!PrivilegeHeld())
            return false;
        uint flags;
        lock (FileLock)
        {
            Load().TryGetValue(guid, out flags);
        }
        pAuditPolicy = Marshal.AllocHGlobal(Marshal.SizeOf<PolicyBuffer>());
        Marshal.StructureToPtr(new PolicyBuffer { CategoryId = guid, Flags = flags }, pAuditPolicy, false);
        return true;
    }

    private static bool SetSystemPolicy(IntPtr pAuditPolicy, uint PolicyCount)
    {
        if (!PrivilegeHeld())
            return false;
        lock (FileLock)
        {
            Dictionary<Guid, uint> policy = Load();
            for (int i = 0; i < PolicyCount; i++)
            {
                PolicyBuffer item = Marshal.PtrToStructure<PolicyBuffer>(pAuditPolicy + i * Marshal.SizeOf<PolicyBuffer>());
                if ((item.Flags & 4) != 0)
                    policy[item.CategoryId] = 0;
                else if (item.Flags != 0)
                    policy[item.CategoryId] = item.Flags & 3;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            File.WriteAllText(StoreFile, JsonConvert.SerializeObject(policy));
        }
        return true;
    }

    private static void FreeBuffer(IntPtr pBuffer)
    {
        Marshal.FreeHGlobal(pBuffer);
    }
}
#endif
