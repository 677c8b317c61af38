using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Names of the action-store formats (pipe 118/119): 1 current, 2 legacy, 3 with version table.
/// </summary>
internal static class fg
{
    public static readonly string[] b = { string.Empty, "1", "2", "3" };
}

/// <summary>
/// Reads an action snapshot sent by a client (pipe 114).
/// </summary>
internal static class em
{
    public static ElementSnapshot b(string xml) => ElementSnapshot.FromXml(xml);
}

/// <summary>
/// Pipe 101: blacklist entries to add (Items) with the request id; the reply carries the new
/// revision or a note. The keys are those of the configuration app's SyncMessage.
/// </summary>
internal sealed class ClientMessage
{
    public string Id;

    [JsonProperty("Banned")]
    public HostEntry[] Items = new HostEntry[0];

    [JsonProperty("InitiallyBanned")]
    public int? Revision;

    [JsonProperty("ApplicationVersion")]
    public string Note;

    public string ToJson() => JsonConvert.SerializeObject(this);

    public static ClientMessage FromJson(string json) => JsonConvert.DeserializeObject<ClientMessage>(json);
}

/// <summary>
/// A file's checksum.
/// </summary>
internal sealed class Checksum
{
    public string Path;

    public string Value;
}

/// <summary>
/// Checksum task (pipe 144): computes the SHA-256 of the file d_ (e_ holds the result).
/// </summary>
internal sealed class bq : ServiceTask
{
    public string d_;

    public Checksum[] e_ = new Checksum[0];

    protected override string Description => d_;

    protected override void Do()
    {
        using (var sha = SHA256.Create())
        using (var stream = File.OpenRead(d_))
        {
            e_ = new[] { new Checksum { Path = d_, Value = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty) } };
        }
    }
}

/// <summary>
/// Reply to pipe 144: the checksums (d) or the failure (c).
/// </summary>
internal sealed class bo
{
    public Checksum[] d;

    public ErrorKind c;

    public string a() => JsonConvert.SerializeObject(new { Checksums = d, Error = c?.c() });
}

/// <summary>
/// Update checks and support requests. The vendor's servers cannot be reached from here: checking
/// reports the version the update store last recorded, and a support request is never sent. The
/// message a client asks for (pipe 211) is the service's own system report.
/// </summary>
internal static class UpdateChecker
{
    public static void CheckForUpdates()
    {
        UpdateChecker3.Instance.Subscribe(version => CommandRouter.SendVersion(version));
    }

    public static void SubscribeMessages(Action<string> onMessage)
    {
        onMessage(SystemReport.BuildReport(true));
    }

    public static void SubscribeEvents(ConfigDocument request, Action<string> onEvent, Action<bool> onDone)
    {
        onDone(false);
    }
}

/// <summary>
/// Support request / update-message document (Notes).
/// </summary>
internal sealed class ConfigDocument
{
    public string Notes = string.Empty;

    public string ToXml() => "<document><notes>" + System.Security.SecurityElement.Escape(Notes) + "</notes></document>";

    /// <summary>
    /// A support request (pipe 213) comes as the configuration app's JSON record; its report (ix)
    /// becomes Notes.
    /// </summary>
    public static ConfigDocument FromXml(string json) => new ConfigDocument { Notes = (string)JObject.Parse(json)["ix"] ?? string.Empty };
}

/// <summary>
/// Removes the program's leftover registry settings (pipe 37). The program keeps no registry
/// settings on this machine, so there is nothing to remove.
/// </summary>
internal static class RegistryCleaner
{
    public static void CleanRegistry()
    {
        Logger.Info(nameof(RegistryCleaner) + ": no registry settings to remove");
    }
}

/// <summary>
/// Licence callbacks of pipe clients (pipe 18/20/22). They are called when the licence state
/// changes; with no licence activated here it never changes.
/// </summary>
internal static class ClientHooks
{
    private static readonly List<Action<ByteMixer>> Callbacks = new List<Action<ByteMixer>>();

    private static readonly List<Action<bool>> StateCallbacks = new List<Action<bool>>();

    public static void RegisterCallback(string target, Action<ByteMixer> callback)
    {
        lock (Callbacks)
        {
            Callbacks.Add(callback);
        }
    }

    public static void RegisterHandler(ItemDescriptor descriptor, Action<ByteMixer> callback) => RegisterCallback(null, callback);

    public static void RegisterStateCallback(Action<bool> callback)
    {
        lock (StateCallbacks)
        {
            StateCallbacks.Add(callback);
        }
    }
}

/// <summary>
/// Body of pipe 18: request id and target, separated by a colon (as the configuration app's
/// PairingFormat); replies carry the id back.
/// </summary>
internal static class mp
{
    public static void b(string body, out Guid requestId, out string target)
    {
        var parts = (body ?? string.Empty).Split(new[] { ':' }, 2);
        requestId = Guid.TryParse(parts[0].Trim(), out var id) ? id : Guid.Empty;
        target = parts.Length > 1 ? parts[1].Trim() : string.Empty;
    }

    public static string a(Guid requestId, string text) => requestId + ":" + text;
}


/// <summary>
/// Calls to members the tree does not name (an obfuscated call by number): logged, nothing runs.
/// </summary>
internal static class Dispatcher
{
    public static object by(int member, object target, object[] types, object[] arguments)
    {
        Logger.Debug(nameof(Dispatcher) + ": no member " + member);
        return null;
    }
}

internal static class TaskNames
{
    public static string GetName(this string text) => text;
}

public abstract partial class BackgroundTask
{
    /// <summary>
    /// The task as stored (its XML); Create(key, context) makes a fresh copy bound to a context.
    /// </summary>
    public string GetKey() => ToXml();

    public string GetName() => Description;

    public static BackgroundTask Create(string key, object context) => Parse(key, context);
}

sealed partial class ItemDescriptor
{
    /// <summary>
    /// Reads a descriptor sent by a client (JSON).
    /// </summary>
    public static ItemDescriptor Create(string json) =>
        JsonConvert.DeserializeObject<ItemDescriptor>(json, new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
}

/// <summary>
/// Enables the audit privilege (SeSecurityPrivilege) in this process's token before the audit policy
/// is read or set; throws Win32Exception when the token does not hold it.
/// </summary>
internal static partial class da
{
#if !HOST_STANDINS
    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern IntPtr GetCurrentProcess();

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

    [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
    private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

    [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivilege state, int length, IntPtr previous, IntPtr returnLength);
#endif

    /// <summary>
    /// TOKEN_PRIVILEGES with one entry.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    private struct TokenPrivilege
    {
        public int Count;
        public long Luid;
        public int Attributes;
    }

    public static void a()
    {
        // TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY
        if (!OpenProcessToken(GetCurrentProcess(), 0x28, out IntPtr token))
            throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        try
        {
            // SE_PRIVILEGE_ENABLED; a token without the privilege leaves ERROR_NOT_ALL_ASSIGNED (1300).
            var state = new TokenPrivilege { Count = 1, Attributes = 2 };
            if (!LookupPrivilegeValue(null, "SeSecurityPrivilege", out state.Luid) ||
                !AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero) ||
                System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 1300)
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }
        finally
        {
            CloseHandle(token);
        }
    }
}

/// <summary>
/// Native buffers for the audit policy calls; b() copies a structure into a buffer that lives until
/// Dispose.
/// </summary>
internal sealed class dc : IDisposable
{
    private readonly List<IntPtr> buffers = new List<IntPtr>();

    public IntPtr b<T>(T value) where T : struct
    {
        var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf<T>());
        System.Runtime.InteropServices.Marshal.StructureToPtr(value, buffer, false);
        buffers.Add(buffer);
        return buffer;
    }

    public void Dispose()
    {
        buffers.ForEach(System.Runtime.InteropServices.Marshal.FreeHGlobal);
        buffers.Clear();
    }
}
