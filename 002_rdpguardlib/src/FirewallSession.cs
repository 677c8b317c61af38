using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// A session on the filtering engine (FirewallNative) for the filters of one sub-layer. The
/// registration names the objects: Clsid is the sub-layer key, the interfaces' TypeLibId the
/// provider key, Description and ProgId their name and description, and each interface a layer
/// (the default one takes IPv6 filters, the other IPv4). Opening the session adds the provider and
/// the sub-layer when they are missing. A call the engine refuses throws a Win32Exception with its
/// status.
/// </summary>
internal abstract partial class aj : IDisposable
{
    private readonly ComRegistration registration;

    private IntPtr engine;

    protected aj(ComRegistration registration)
    {
        this.registration = registration;
    }

    protected abstract ConfigSource BuildSnapshot(x source);

    private Guid ProviderKey => registration.Interfaces[0].TypeLibId;

    /// <summary>
    /// The filters of this sub-layer, read back through BuildSnapshot.
    /// </summary>
    public ConfigSource[] Rules => Enumerate(null);

    public ConfigSource[] a_ => Rules;

    public ConfigSource[] FindRules(string name) => Enumerate(name);

    public void Open()
    {
        if (engine != IntPtr.Zero)
        {
            return;
        }
        Check(FirewallNative.FwpmEngineOpen0(null, SessionTimeout.Short, IntPtr.Zero, IntPtr.Zero, out engine));
        var provider = ProviderKey;
        var subLayer = registration.Clsid;
        var display = new t { a = registration.Description, b = registration.ProgId };
        if (!Exists(FirewallNative.FwpmProviderGetByKey0(engine, ref provider, out var found), found, EngineStatus.Code5))
        {
            var descriptor = new ProviderDescriptor { ProviderKey = provider, DisplayData = display, Flags = m.Persistent };
            Check(FirewallNative.FwpmProviderAdd0(engine, ref descriptor, IntPtr.Zero));
        }
        if (!Exists(FirewallNative.FwpmSubLayerGetByKey0(engine, ref subLayer, out found), found, EngineStatus.Code7))
        {
            using (var key = new Native())
            {
                var record = new ad { a = subLayer, b = display, c = m.Persistent, d = key.Add(provider), f = 0x100 };
                Check(FirewallNative.FwpmSubLayerAdd0(engine, ref record, IntPtr.Zero));
            }
        }
    }

    /// <summary>
    /// Changes made until CommitTransaction take effect together; closing the session before the
    /// commit drops them.
    /// </summary>
    public void BeginTransaction()
    {
        Open();
        Check(FirewallNative.FwpmTransactionBegin0(engine, 0));
    }

    public void CommitTransaction()
    {
        Check(FirewallNative.FwpmTransactionCommit0(engine));
    }

    /// <summary>
    /// Adds one persistent filter of this sub-layer for the addresses (the remote address equal to
    /// one of them), on the protocol and local port or port range when given; returns its id.
    /// </summary>
    public ulong AddRule(bool isIPv6, Category action, KeyKind? protocol, Placement? placement, Tier weight, IpAddressRange[] addresses, string name, byte[] data)
    {
        Open();
        using (var native = new Native())
        {
            var conditions = new List<aa>();
            if (protocol.HasValue)
            {
                conditions.Add(Condition(c.bf, c.Equal, StatusCode.Code1, new FilterCondition.ValueUnion { ByteValue = (byte)protocol.Value }));
            }
            if (placement.HasValue)
            {
                conditions.Add(placement.Value.HasPort
                    ? Condition(c.bg, c.Equal, StatusCode.Code2, new FilterCondition.ValueUnion { UShortValue = placement.Value.Port })
                    : RangeCondition(c.bg, native, Value(StatusCode.Code2, new FilterCondition.ValueUnion { UShortValue = placement.Value.Port }), Value(StatusCode.Code2, new FilterCondition.ValueUnion { UShortValue = placement.Value.Upper })));
            }
            conditions.AddRange(addresses.Select(address => AddressCondition(address, native)));
            var filter = new x
            {
                b = new t { a = name },
                c = m.Persistent,
                d = native.Add(ProviderKey),
                e = new ByteBlob { Size = (uint)(data?.Length ?? 0), Data = native.Add(data ?? new byte[0]) },
                f = registration.Interfaces.First(i => i.IsDefault == isIPv6).Iid,
                g = registration.Clsid,
                h = Value(StatusCode.Code1, new FilterCondition.ValueUnion { ByteValue = (byte)weight }),
                i = (uint)conditions.Count,
                j = native.Add(conditions),
                k = new FilterAction { Type = action }
            };
            Check(FirewallNative.FwpmFilterAdd0(engine, ref filter, IntPtr.Zero, out var id));
            return id;
        }
    }

    /// <summary>
    /// Deletes the rule's filter; one that is already gone counts as deleted.
    /// </summary>
    public void DeleteRule(ConfigSource rule)
    {
        Open();
        var status = FirewallNative.FwpmFilterDeleteById0(engine, rule.Key);
        if (status != EngineStatus.Code3)
        {
            Check(status);
        }
    }

    /// <summary>
    /// Removes what is left of this sub-layer: its filters, the sub-layer, and the provider unless
    /// another sub-layer still uses it.
    /// </summary>
    public void Flush()
    {
        foreach (var rule in Rules)
        {
            DeleteRule(rule);
        }
        var subLayer = registration.Clsid;
        var provider = ProviderKey;
        Check(FirewallNative.FwpmSubLayerDeleteByKey0(engine, ref subLayer));
        var status = FirewallNative.FwpmProviderDeleteByKey0(engine, ref provider);
        if (status != EngineStatus.Code10)
        {
            Check(status);
        }
    }

    public void Dispose()
    {
        if (engine != IntPtr.Zero)
        {
            FirewallNative.FwpmEngineClose0(engine);
            engine = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Reads a remote address condition back: a single address or a range.
    /// </summary>
    protected static IpAddressRange ReadAddress(aa condition)
    {
        if (condition.c.aij != StatusCode.Code258)
        {
            return ReadAddress(condition.c.aij, condition.c.b);
        }
        var range = db.b<ValueRange>(condition.c.b.u);
        return new IpAddressRange(ReadAddress(range.Lower.aif, range.Lower.b).Start, ReadAddress(range.Upper.aif, range.Upper.b).Start);
    }

    private static IpAddressRange ReadAddress(StatusCode type, FilterCondition.ValueUnion value) =>
        type == StatusCode.Code3 ? new IpAddressRange(value.UIntValue) : new IpAddressRange(new System.Net.IPAddress(db.d(value.PtrValue2, 16)));

    private ConfigSource[] Enumerate(string name)
    {
        Open();
        var rules = new List<ConfigSource>();
        Check(FirewallNative.FwpmFilterCreateEnumHandle0(engine, IntPtr.Zero, out var handle));
        try
        {
            while (true)
            {
                Check(FirewallNative.FwpmFilterEnum0(engine, handle, 256, out var entries, out var count));
                try
                {
                    for (var index = 0; index < count; index++)
                    {
                        var filter = db.b<x>(Marshal.ReadIntPtr(entries, index * IntPtr.Size));
                        if (filter.g == registration.Clsid && (name == null || filter.b.a == name))
                        {
                            rules.Add(BuildSnapshot(filter));
                        }
                    }
                }
                finally
                {
                    if (entries != IntPtr.Zero)
                    {
                        FirewallNative.FwpmFreeMemory0(ref entries);
                    }
                }
                if (count == 0)
                {
                    return rules.ToArray();
                }
            }
        }
        finally
        {
            FirewallNative.FwpmFilterDestroyEnumHandle0(engine, handle);
        }
    }

    /// <summary>
    /// True when the engine returned the object (which is then freed), false when it answered
    /// notFound; any other status throws.
    /// </summary>
    private static bool Exists(EngineStatus status, IntPtr found, EngineStatus notFound)
    {
        if (status == notFound)
        {
            return false;
        }
        Check(status);
        FirewallNative.FwpmFreeMemory0(ref found);
        return true;
    }

    private static aa AddressCondition(IpAddressRange address, Native native)
    {
        if (!address.IsRange)
        {
            var value = AddressValue(address.Start, address.IsIPv6, native);
            return Condition(c.RemoteAddress, c.Equal, value.aif, value.b);
        }
        return RangeCondition(c.RemoteAddress, native, AddressValue(address.Start, address.IsIPv6, native), AddressValue(address.End, address.IsIPv6, native));
    }

    /// <summary>
    /// An IPv4 address is a 32-bit number, an IPv6 address 16 bytes (ipv6 is IpAddressRange.IsIPv6).
    /// </summary>
    private static v AddressValue(ClientInfo address, bool ipv6, Native native) => ipv6
        ? Value(StatusCode.Code11, new FilterCondition.ValueUnion { PtrValue2 = native.Add(IpAddressConverter.ConvertToAddress(address, true).GetAddressBytes()) })
        : Value(StatusCode.Code3, new FilterCondition.ValueUnion { UIntValue = (uint)address.Low });

    private static aa RangeCondition(Guid field, Native native, v lower, v upper) =>
        Condition(field, c.Range, StatusCode.Code258, new FilterCondition.ValueUnion { PtrValue12 = native.Add(new ValueRange { Lower = lower, Upper = upper }) });

    private static aa Condition(Guid field, uint match, StatusCode type, FilterCondition.ValueUnion value) =>
        new aa { a = field, b = match, c = new FilterCondition { ValueType = type, Value = value } };

    private static v Value(StatusCode type, FilterCondition.ValueUnion value) => new v { aif = type, b = value };

    private static void Check(EngineStatus status)
    {
        if (status != EngineStatus.Success)
        {
            throw new Win32Exception((int)status);
        }
    }

    /// <summary>
    /// Native memory for one call, freed when the call is done.
    /// </summary>
    private sealed class Native : IDisposable
    {
        private readonly List<IntPtr> blocks = new List<IntPtr>();

        public IntPtr Add(byte[] data)
        {
            var block = Alloc(data.Length);
            Marshal.Copy(data, 0, block, data.Length);
            return block;
        }

        public IntPtr Add<T>(T value) where T : struct
        {
            var block = Alloc(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(value, block, false);
            return block;
        }

        public IntPtr Add<T>(List<T> values) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var block = Alloc(size * values.Count);
            for (var index = 0; index < values.Count; index++)
            {
                Marshal.StructureToPtr(values[index], block + index * size, false);
            }
            return block;
        }

        public void Dispose() => blocks.ForEach(Marshal.FreeHGlobal);

        private IntPtr Alloc(int size)
        {
            var block = Marshal.AllocHGlobal(Math.Max(1, size));
            blocks.Add(block);
            return block;
        }
    }
}

/// <summary>
/// Session on the filters of GeoIP's allow-only mode, in a sub-layer of their own: IsAvailable is
/// whether the filtering engine opens. Its snapshots keep each filter's action (Owner), protocol,
/// port, remote addresses (Tags) and the entries kept in the provider data (Items).
/// </summary>
internal sealed class Probe : aj
{
    private static readonly Guid ProviderKey = new Guid("7d3e2b1a-5c4f-4e8d-9b6a-1f2e3d4c5b6a");

    private static readonly ComRegistration Registration = new ComRegistration
    {
        Clsid = new Guid("4b1c0d3e-2f5a-4c7e-9a61-3d2b7f0e5a11"),
        Description = "GeoIP allow-only",
        ProgId = "Addresses outside the allowed countries",
        Interfaces = new[]
        {
            new InterfaceRegistration { IsDefault = false, Iid = ComponentIds.ComponentId45, TypeLibId = ProviderKey },
            new InterfaceRegistration { IsDefault = true, Iid = ComponentIds.ComponentId47, TypeLibId = ProviderKey }
        }
    };

    public Probe() : base(Registration)
    {
    }

    public bool IsAvailable()
    {
        try
        {
            Open();
            return true;
        }
        catch (Win32Exception ex)
        {
            Logger.Error(ex.Message);
            return false;
        }
    }

    protected override ConfigSource BuildSnapshot(x source)
    {
        var snapshot = new ConfigSource { Key = source.n, Label = source.b.a, Owner = source.k.Type };
        snapshot.FromBytes(db.d(source.e.b, (int)source.e.a));
        var tags = new List<IpAddressRange>();
        for (var index = 0; index < source.i; index++)
        {
            var condition = db.b<aa>(source.j + index * db.a<aa>());
            if (condition.a == c.bf)
            {
                snapshot.Kind = (KeyKind)condition.c.b.aik;
            }
            else if (condition.a == c.bg)
            {
                var range = condition.c.aij == StatusCode.Code258 ? db.b<ValueRange>(condition.c.b.u) : new ValueRange { Lower = new v { b = condition.c.b }, Upper = new v { b = condition.c.b } };
                snapshot.Detail = new Placement(range.Lower.b.b, range.Upper.b.b);
            }
            else if (condition.a == c.RemoteAddress)
            {
                tags.Add(ReadAddress(condition));
            }
        }
        snapshot.Tags = tags.ToArray();
        return snapshot;
    }
}
