// Stand-in for the Windows Filtering Platform (the FWPUCLNT.DLL engine behind FirewallNative.cs) as 002's
// firewall rules see it: `aj` is the session base class of SnapshotBuilder (open, transactions, add /
// delete / enumerate filters), `x`/`aa`/`v` are the filter, condition and value records it hands to
// SnapshotBuilder.BuildSnapshot, `c` holds the condition field keys, `t`/`m`/`ad` the display-data,
// flags and sub-layer records FirewallNative.cs declares. There is no filtering engine on this
// machine: the filters are kept in a JSON file (environment variable FIREWALL_STANDIN_FILE, default
// firewall.json in the settings folder), so a run can list which addresses are blocked. Nothing
// filters traffic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

/// <summary>
/// Firewall session (stand-in). Changes made inside a transaction are written when it commits.
/// </summary>
internal abstract partial class aj : IDisposable
{
    private static readonly object FileLock = new object();

    private readonly ComRegistration registration;

    private readonly List<IntPtr> allocations = new List<IntPtr>();

    private List<WfpFilter> filters;

    private bool inTransaction;

    protected aj(ComRegistration registration)
    {
        this.registration = registration;
    }

    /// <summary>
    /// The file holding the filters.
    /// </summary>
    public static string StoreFile
    {
        get
        {
            var path = Environment.GetEnvironmentVariable("FIREWALL_STANDIN_FILE");
            return string.IsNullOrEmpty(path) ? Path.Combine(SecureFileOps.AppDataRoot, "firewall.json") : path;
        }
    }

    protected abstract ConfigSource BuildSnapshot(x source);

    public void Open()
    {
        Load();
    }

    public void BeginTransaction()
    {
        Load();
        inTransaction = true;
    }

    public void CommitTransaction()
    {
        inTransaction = false;
        Save();
    }

    /// <summary>
    /// Adds one filter blocking the addresses (for one protocol and local port or range when given)
    /// and returns its id.
    /// </summary>
    public ulong AddRule(bool isIPv4, Category action, KeyKind? protocol, Placement? placement, Tier weight, IpAddressRange[] addresses, string name, byte[] data)
    {
        Load();
        var filter = new WfpFilter
        {
            Id = filters.Count == 0 ? 1 : filters.Max(f => f.Id) + 1,
            Name = name,
            Provider = registration?.Clsid ?? Guid.Empty,
            IsIPv4 = isIPv4,
            Action = action,
            Weight = (byte)weight,
            Protocol = (byte?)protocol,
            PortLow = placement?.Port,
            PortHigh = placement?.Upper,
            Addresses = addresses.Select(a => a.ToString()).ToArray(),
            Data = data ?? new byte[0]
        };
        filters.Add(filter);
        if (!inTransaction)
        {
            Save();
        }
        return filter.Id;
    }

    public void DeleteRule(ConfigSource rule)
    {
        Load();
        filters.RemoveAll(f => f.Id == rule.Key);
        if (!inTransaction)
        {
            Save();
        }
    }

    /// <summary>
    /// The filters of this provider, read back through BuildSnapshot.
    /// </summary>
    public ConfigSource[] Rules => Enumerate(null);

    public ConfigSource[] FindRules(string name) => Enumerate(name);

    /// <summary>
    /// Writes the filters now.
    /// </summary>
    public void Flush()
    {
        Save();
    }

    public void Dispose()
    {
        foreach (var p in allocations)
        {
            Marshal.FreeHGlobal(p);
        }
        allocations.Clear();
    }

    /// <summary>
    /// Every filter currently kept by the stand-in (for listing the blocked addresses).
    /// </summary>
    public static WfpFilter[] ReadAll()
    {
        lock (FileLock)
        {
            var path = StoreFile;
            return File.Exists(path) ? JsonConvert.DeserializeObject<WfpFilter[]>(File.ReadAllText(path)) ?? new WfpFilter[0] : new WfpFilter[0];
        }
    }

    private ConfigSource[] Enumerate(string name)
    {
        Load();
        var provider = registration?.Clsid ?? Guid.Empty;
        return filters.Where(f => f.Provider == provider && (name == null || f.Name == name)).Select(f => BuildSnapshot(ToNative(f))).ToArray();
    }

    private x ToNative(WfpFilter f)
    {
        var record = new x { n = f.Id, b = new t { a = f.Name } };
        var data = Alloc(f.Data.Length);
        Marshal.Copy(f.Data, 0, data, f.Data.Length);
        record.e = new WfpBlob { a = (uint)f.Data.Length, b = data };

        var conditions = new List<aa>();
        if (f.Protocol.HasValue)
        {
            conditions.Add(new aa { a = c.bf, c = new WfpConditionValue { aij = StatusCode.Code1, b = new WfpValueUnion { aik = f.Protocol.Value } } });
        }
        if (f.PortLow.HasValue)
        {
            if (f.PortLow == f.PortHigh)
            {
                conditions.Add(new aa { a = c.bg, c = new WfpConditionValue { aij = StatusCode.Code2, b = new WfpValueUnion { b = f.PortLow.Value } } });
            }
            else
            {
                var range = new ValueRange
                {
                    Lower = new v { aif = StatusCode.Code2, b = new WfpValueUnion { b = f.PortLow.Value } },
                    Upper = new v { aif = StatusCode.Code2, b = new WfpValueUnion { b = f.PortHigh.Value } }
                };
                var rangePtr = Alloc(Marshal.SizeOf<ValueRange>());
                Marshal.StructureToPtr(range, rangePtr, false);
                conditions.Add(new aa { a = c.bg, c = new WfpConditionValue { aij = StatusCode.Code258, b = new WfpValueUnion { u = rangePtr } } });
            }
        }
        var size = Marshal.SizeOf<aa>();
        var array = Alloc(Math.Max(1, conditions.Count) * size);
        for (var i = 0; i < conditions.Count; i++)
        {
            Marshal.StructureToPtr(conditions[i], array + i * size, false);
        }
        record.i = (uint)conditions.Count;
        record.j = array;
        return record;
    }

    private IntPtr Alloc(int size)
    {
        var p = Marshal.AllocHGlobal(Math.Max(1, size));
        allocations.Add(p);
        return p;
    }

    private void Load()
    {
        if (filters == null || !inTransaction)
        {
            filters = ReadAll().ToList();
        }
    }

    private void Save()
    {
        if (filters == null)
        {
            return;
        }
        lock (FileLock)
        {
            var path = StoreFile;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(filters, Formatting.Indented));
        }
    }
}

/// <summary>
/// One filter as the stand-in keeps it.
/// </summary>
internal sealed class WfpFilter
{
    public ulong Id;
    public string Name;
    public Guid Provider;
    public bool IsIPv4;
    public Category Action;
    public byte Weight;
    public byte? Protocol;
    public ushort? PortLow;
    public ushort? PortHigh;
    public string[] Addresses;
    public byte[] Data;
}

/// <summary>
/// Condition field keys (FWPM_CONDITION_IP_PROTOCOL, FWPM_CONDITION_IP_LOCAL_PORT).
/// </summary>
internal static class c
{
    public static readonly Guid bf = new Guid("3971ef2b-623e-4f9a-8cb1-6e79b806b9a7");

    public static readonly Guid bg = new Guid("0c1ba1af-5765-453f-af22-a8f791ac775b");
}

/// <summary>
/// Filter record: n id, b display data, e provider data, i condition count, j conditions.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct x
{
    public Guid k;
    public t b;
    public uint f;
    public IntPtr g;
    public WfpBlob e;
    public Guid l;
    public Guid s;
    public byte w;
    public ulong wv;
    public uint i;
    public IntPtr j;
    public uint act;
    public Guid ctx;
    public ulong n;
    public ulong eff;
}

[StructLayout(LayoutKind.Sequential)]
internal struct WfpBlob
{
    public uint a;
    public IntPtr b;
}

/// <summary>
/// Display data: a name, c description.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct t
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string a;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string c;
}

/// <summary>
/// Provider / sub-layer flags.
/// </summary>
[Flags]
public enum m : uint
{
    None = 0,
    Persistent = 1
}

/// <summary>
/// Filter condition: a field key, b match type, c value.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct aa
{
    public Guid a;
    public uint b;
    public WfpConditionValue c;
}

[StructLayout(LayoutKind.Sequential)]
internal struct WfpConditionValue
{
    public StatusCode aij;
    public WfpValueUnion b;
}

/// <summary>
/// Value union: aik byte, b 16-bit number, u pointer.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct WfpValueUnion
{
    [FieldOffset(0)]
    public byte aik;

    [FieldOffset(0)]
    public ushort b;

    [FieldOffset(0)]
    public IntPtr u;
}

/// <summary>
/// Value: aif type, b union.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct v
{
    public StatusCode aif;
    public WfpValueUnion b;
}

/// <summary>
/// Sub-layer record.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ad
{
    public Guid a;
    public t b;
    public m c;
    public Guid d;
    public WfpBlob e;
    public ushort f;
}

/// <summary>
/// Session on the allow-only provider's filters (stand-in): IsAvailable tells whether the filtering
/// engine answers, which the stand-in always does.
/// </summary>
internal sealed class Probe : aj
{
    private static readonly ComRegistration ProbeRegistration = new ComRegistration { Clsid = new Guid("4b1c0d3e-2f5a-4c7e-9a61-3d2b7f0e5a11") };

    public Probe() : base(ProbeRegistration)
    {
    }

    public bool IsAvailable()
    {
        Open();
        return true;
    }

    protected override ConfigSource BuildSnapshot(x source) => new ConfigSource { Key = source.n, Label = source.b.a };
}

internal abstract partial class aj
{
    public ConfigSource[] a_ => Rules;
}
