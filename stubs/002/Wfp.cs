// Stand-in for FWPUCLNT.DLL, the Windows Filtering Platform client library whose entry points
// FirewallNative.cs declares, used when HOST_STANDINS is defined: the calls the firewall session
// (aj) makes. There is no filtering engine on this machine: the engine's persistent objects
// (providers, sub-layers, filters) are kept in a JSON file (environment variable
// FIREWALL_STANDIN_FILE, default firewall.json in the settings folder), so a run can list what is
// blocked. Nothing filters traffic.
// - Each call reads the file and a change writes it; between FwpmTransactionBegin0 and
//   FwpmTransactionCommit0 a session works on its own copy, written at the commit (one transaction
//   at a time; closing the session drops an open transaction).
// - A filter keeps its conditions readably: Protocol (the IP protocol equal to a number), LocalPort
//   (the local port equal to a number or in a range, "3389" or "1-1024") and Addresses (the remote
//   address equal to one of them, "192.0.2.7", or in a range, "192.0.2.0-192.0.2.255"). Other
//   fields answer FWP_E_CONDITION_NOT_FOUND, other value types FWP_E_TYPE_MISMATCH.
// - Records handed out (GetByKey, Enum) are native memory that FwpmFreeMemory0 frees.
// - A file that cannot be read makes FwpmEngineOpen0 fail with the error's HRESULT.
#if HOST_STANDINS
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;

static partial class FirewallNative
{
	// FWP_E_ status codes (EngineStatus runs from FWP_E_CALLOUT_NOT_FOUND, Code1).
	const EngineStatus CONDITION_NOT_FOUND = EngineStatus.Code2;
	const EngineStatus FILTER_NOT_FOUND = EngineStatus.Code3;
	const EngineStatus PROVIDER_NOT_FOUND = EngineStatus.Code5;
	const EngineStatus SUBLAYER_NOT_FOUND = EngineStatus.Code7;
	const EngineStatus ALREADY_EXISTS = EngineStatus.Code9;
	const EngineStatus IN_USE = EngineStatus.Code10;
	const EngineStatus NO_TXN_IN_PROGRESS = EngineStatus.Code13;
	const EngineStatus TXN_IN_PROGRESS = EngineStatus.Code14;
	const EngineStatus TIMEOUT = EngineStatus.Code18;
	const EngineStatus INVALID_WEIGHT = EngineStatus.Code37;
	const EngineStatus TYPE_MISMATCH = EngineStatus.Code39;

	static readonly object sync = new object();
	static readonly SemaphoreSlim transactionLock = new SemaphoreSlim(1, 1);
	static readonly Dictionary<IntPtr, Store> sessions = new Dictionary<IntPtr, Store>();
	static readonly Dictionary<IntPtr, Queue<StoredFilter>> enumerations = new Dictionary<IntPtr, Queue<StoredFilter>>();
	static readonly Dictionary<IntPtr, List<KeyValuePair<IntPtr, Type>>> handedOut = new Dictionary<IntPtr, List<KeyValuePair<IntPtr, Type>>>();
	static long nextHandle;

	sealed class Store
	{
		public List<StoredProvider> Providers = new List<StoredProvider>();
		public List<StoredSubLayer> SubLayers = new List<StoredSubLayer>();
		public List<StoredFilter> Filters = new List<StoredFilter>();
		public ulong NextId = 1;
	}

	sealed class StoredProvider
	{
		public Guid Key;
		public string Name;
		public string Description;
		public m Flags;
		public byte[] Data;
		public string ServiceName;
	}

	sealed class StoredSubLayer
	{
		public Guid Key;
		public string Name;
		public string Description;
		public m Flags;
		public Guid? Provider;
		public byte[] Data;
		public ushort Weight;
	}

	sealed class StoredFilter
	{
		public ulong Id;
		public Guid Key;
		public string Name;
		public string Description;
		public m Flags;
		public Guid? Provider;
		public byte[] Data;
		public Guid Layer;
		public Guid SubLayer;
		public byte? Weight;
		public Category Action;
		public byte? Protocol;
		public string LocalPort;
		public List<string> Addresses = new List<string>();
	}

	static string StoreFile
	{
		get
		{
			var path = Environment.GetEnvironmentVariable("FIREWALL_STANDIN_FILE");
			return string.IsNullOrEmpty(path) ? Path.Combine(SecureFileOps.AppDataRoot, "firewall.json") : path;
		}
	}

	public static EngineStatus FwpmEngineOpen0(string serverName, SessionTimeout authnService, IntPtr authIdentity, IntPtr session, out IntPtr engineHandle)
	{
		engineHandle = IntPtr.Zero;
		try
		{
			Read();
		}
		catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
		{
			return (EngineStatus)(uint)ex.HResult;
		}
		lock (sync)
		{
			engineHandle = new IntPtr(Interlocked.Increment(ref nextHandle));
			sessions[engineHandle] = null;
		}
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmEngineClose0(IntPtr engineHandle)
	{
		lock (sync)
		{
			if (sessions.TryGetValue(engineHandle, out var transaction) && transaction != null)
			{
				transactionLock.Release();
			}
			sessions.Remove(engineHandle);
		}
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmTransactionBegin0(IntPtr engineHandle, uint flags)
	{
		if (Transaction(engineHandle) != null)
		{
			return TXN_IN_PROGRESS;
		}
		if (!transactionLock.Wait(TimeSpan.FromSeconds(30)))
		{
			return TIMEOUT;
		}
		var copy = Read();
		lock (sync)
		{
			sessions[engineHandle] = copy;
		}
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmTransactionCommit0(IntPtr engineHandle)
	{
		var transaction = Transaction(engineHandle);
		if (transaction == null)
		{
			return NO_TXN_IN_PROGRESS;
		}
		Write(transaction);
		lock (sync)
		{
			sessions[engineHandle] = null;
		}
		transactionLock.Release();
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmProviderAdd0(IntPtr engineHandle, ref ProviderDescriptor provider, IntPtr securityDescriptor)
	{
		var added = new StoredProvider { Key = provider.ProviderKey, Name = provider.DisplayData.a, Description = provider.DisplayData.b, Flags = provider.Flags, Data = Bytes(provider.ProviderData), ServiceName = provider.ServiceName };
		return Change(engineHandle, store =>
		{
			if (store.Providers.Any(p => p.Key == added.Key))
			{
				return ALREADY_EXISTS;
			}
			store.Providers.Add(added);
			return EngineStatus.Success;
		});
	}

	public static EngineStatus FwpmProviderGetByKey0(IntPtr engineHandle, ref Guid key, out IntPtr provider)
	{
		var wanted = key;
		var found = View(engineHandle).Providers.FirstOrDefault(p => p.Key == wanted);
		provider = IntPtr.Zero;
		if (found == null)
		{
			return PROVIDER_NOT_FOUND;
		}
		var blocks = new List<KeyValuePair<IntPtr, Type>>();
		provider = Hand(blocks, new ProviderDescriptor { ProviderKey = found.Key, DisplayData = new t { a = found.Name, b = found.Description }, Flags = found.Flags, ProviderData = Blob(blocks, found.Data), ServiceName = found.ServiceName });
		Keep(provider, blocks);
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmProviderDeleteByKey0(IntPtr engineHandle, ref Guid key)
	{
		var wanted = key;
		return Change(engineHandle, store =>
		{
			if (!store.Providers.Any(p => p.Key == wanted))
			{
				return PROVIDER_NOT_FOUND;
			}
			if (store.SubLayers.Any(s => s.Provider == wanted) || store.Filters.Any(f => f.Provider == wanted))
			{
				return IN_USE;
			}
			store.Providers.RemoveAll(p => p.Key == wanted);
			return EngineStatus.Success;
		});
	}

	public static EngineStatus FwpmSubLayerAdd0(IntPtr engineHandle, ref ad subLayer, IntPtr securityDescriptor)
	{
		var added = new StoredSubLayer { Key = subLayer.a, Name = subLayer.b.a, Description = subLayer.b.b, Flags = subLayer.c, Provider = Key(subLayer.d), Data = Bytes(subLayer.e), Weight = subLayer.f };
		return Change(engineHandle, store =>
		{
			if (store.SubLayers.Any(s => s.Key == added.Key))
			{
				return ALREADY_EXISTS;
			}
			if (added.Provider.HasValue && !store.Providers.Any(p => p.Key == added.Provider))
			{
				return PROVIDER_NOT_FOUND;
			}
			store.SubLayers.Add(added);
			return EngineStatus.Success;
		});
	}

	public static EngineStatus FwpmSubLayerGetByKey0(IntPtr engineHandle, ref Guid key, out IntPtr subLayer)
	{
		var wanted = key;
		var found = View(engineHandle).SubLayers.FirstOrDefault(s => s.Key == wanted);
		subLayer = IntPtr.Zero;
		if (found == null)
		{
			return SUBLAYER_NOT_FOUND;
		}
		var blocks = new List<KeyValuePair<IntPtr, Type>>();
		subLayer = Hand(blocks, new ad { a = found.Key, b = new t { a = found.Name, b = found.Description }, c = found.Flags, d = KeyPointer(blocks, found.Provider), e = Blob(blocks, found.Data), f = found.Weight });
		Keep(subLayer, blocks);
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmSubLayerDeleteByKey0(IntPtr engineHandle, ref Guid key)
	{
		var wanted = key;
		return Change(engineHandle, store =>
		{
			if (!store.SubLayers.Any(s => s.Key == wanted))
			{
				return SUBLAYER_NOT_FOUND;
			}
			if (store.Filters.Any(f => f.SubLayer == wanted))
			{
				return IN_USE;
			}
			store.SubLayers.RemoveAll(s => s.Key == wanted);
			return EngineStatus.Success;
		});
	}

	internal static EngineStatus FwpmFilterAdd0(IntPtr engineHandle, ref x filter, IntPtr securityDescriptor, out ulong id)
	{
		id = 0;
		var added = new StoredFilter { Key = filter.a == Guid.Empty ? Guid.NewGuid() : filter.a, Name = filter.b.a, Description = filter.b.b, Flags = filter.c, Provider = Key(filter.d), Data = Bytes(filter.e), Layer = filter.f, SubLayer = filter.g, Action = filter.k.Type };
		if (filter.h.aif == StatusCode.Code1)
		{
			added.Weight = filter.h.b.ByteValue;
		}
		else if (filter.h.aif != StatusCode.Code0)
		{
			return INVALID_WEIGHT;
		}
		for (var index = 0; index < filter.i; index++)
		{
			var status = AddCondition(added, Marshal.PtrToStructure<aa>(filter.j + index * Marshal.SizeOf<aa>()));
			if (status != EngineStatus.Success)
			{
				return status;
			}
		}
		var result = Change(engineHandle, store =>
		{
			if (!store.SubLayers.Any(s => s.Key == added.SubLayer))
			{
				return SUBLAYER_NOT_FOUND;
			}
			if (added.Provider.HasValue && !store.Providers.Any(p => p.Key == added.Provider))
			{
				return PROVIDER_NOT_FOUND;
			}
			if (store.Filters.Any(f => f.Key == added.Key))
			{
				return ALREADY_EXISTS;
			}
			added.Id = store.NextId++;
			store.Filters.Add(added);
			return EngineStatus.Success;
		});
		id = added.Id;
		return result;
	}

	internal static EngineStatus FwpmFilterDeleteById0(IntPtr engineHandle, ulong id)
	{
		return Change(engineHandle, store => store.Filters.RemoveAll(f => f.Id == id) == 0 ? FILTER_NOT_FOUND : EngineStatus.Success);
	}

	/// <summary>
	/// The enumeration holds every filter the session sees now (the callers pass no template).
	/// </summary>
	public static EngineStatus FwpmFilterCreateEnumHandle0(IntPtr engineHandle, IntPtr enumTemplate, out IntPtr enumHandle)
	{
		var filters = new Queue<StoredFilter>(View(engineHandle).Filters);
		lock (sync)
		{
			enumHandle = new IntPtr(Interlocked.Increment(ref nextHandle));
			enumerations[enumHandle] = filters;
		}
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmFilterEnum0(IntPtr engineHandle, IntPtr enumHandle, uint numEntriesRequested, out IntPtr entries, out uint numEntriesReturned)
	{
		var taken = new List<StoredFilter>();
		lock (sync)
		{
			var queue = enumerations[enumHandle];
			while (queue.Count > 0 && taken.Count < numEntriesRequested)
			{
				taken.Add(queue.Dequeue());
			}
		}
		entries = IntPtr.Zero;
		numEntriesReturned = (uint)taken.Count;
		if (taken.Count == 0)
		{
			return EngineStatus.Success;
		}
		var blocks = new List<KeyValuePair<IntPtr, Type>>();
		entries = Alloc(blocks, taken.Count * IntPtr.Size);
		for (var index = 0; index < taken.Count; index++)
		{
			Marshal.WriteIntPtr(entries, index * IntPtr.Size, Hand(blocks, ToNative(taken[index], blocks)));
		}
		Keep(entries, blocks);
		return EngineStatus.Success;
	}

	public static EngineStatus FwpmFilterDestroyEnumHandle0(IntPtr engineHandle, IntPtr enumHandle)
	{
		lock (sync)
		{
			enumerations.Remove(enumHandle);
		}
		return EngineStatus.Success;
	}

	public static void FwpmFreeMemory0(ref IntPtr memory)
	{
		List<KeyValuePair<IntPtr, Type>> blocks;
		lock (sync)
		{
			if (!handedOut.TryGetValue(memory, out blocks))
			{
				return;
			}
			handedOut.Remove(memory);
		}
		foreach (var block in blocks)
		{
			if (block.Value != null)
			{
				Marshal.DestroyStructure(block.Key, block.Value);
			}
			Marshal.FreeHGlobal(block.Key);
		}
		memory = IntPtr.Zero;
	}

	static EngineStatus AddCondition(StoredFilter filter, aa condition)
	{
		var type = condition.c.ValueType;
		var value = condition.c.Value;
		var range = type == StatusCode.Code258 && condition.b == c.Range ? Marshal.PtrToStructure<ValueRange>(value.PtrValue12) : (ValueRange?)null;
		if (condition.a == c.bf)
		{
			if (type != StatusCode.Code1)
			{
				return TYPE_MISMATCH;
			}
			filter.Protocol = value.ByteValue;
		}
		else if (condition.a == c.bg)
		{
			if (range.HasValue && range.Value.Lower.aif == StatusCode.Code2 && range.Value.Upper.aif == StatusCode.Code2)
			{
				filter.LocalPort = range.Value.Lower.b.UShortValue + "-" + range.Value.Upper.b.UShortValue;
			}
			else if (type == StatusCode.Code2)
			{
				filter.LocalPort = value.UShortValue.ToString();
			}
			else
			{
				return TYPE_MISMATCH;
			}
		}
		else if (condition.a == c.RemoteAddress)
		{
			var text = range.HasValue ? Address(range.Value.Lower) + "-" + Address(range.Value.Upper) : Address(new v { aif = type, b = value });
			if (text == null || text.StartsWith("-") || text.EndsWith("-"))
			{
				return TYPE_MISMATCH;
			}
			filter.Addresses.Add(text);
		}
		else
		{
			return CONDITION_NOT_FOUND;
		}
		return EngineStatus.Success;
	}

	/// <summary>
	/// An address value as text: a 32-bit number is an IPv4 address, 16 bytes an IPv6 address.
	/// </summary>
	static string Address(v value)
	{
		if (value.aif == StatusCode.Code3)
		{
			return new IPAddress(BitConverter.GetBytes(value.b.UIntValue).Reverse().ToArray()).ToString();
		}
		if (value.aif == StatusCode.Code11)
		{
			var bytes = new byte[16];
			Marshal.Copy(value.b.PtrValue2, bytes, 0, 16);
			return new IPAddress(bytes).ToString();
		}
		return null;
	}

	static x ToNative(StoredFilter filter, List<KeyValuePair<IntPtr, Type>> blocks)
	{
		var conditions = new List<aa>();
		if (filter.Protocol.HasValue)
		{
			conditions.Add(new aa { a = c.bf, b = c.Equal, c = new FilterCondition { ValueType = StatusCode.Code1, Value = new FilterCondition.ValueUnion { ByteValue = filter.Protocol.Value } } });
		}
		if (filter.LocalPort != null)
		{
			var ports = filter.LocalPort.Split('-').Select(ushort.Parse).ToArray();
			conditions.Add(ports.Length == 1
				? new aa { a = c.bg, b = c.Equal, c = new FilterCondition { ValueType = StatusCode.Code2, Value = new FilterCondition.ValueUnion { UShortValue = ports[0] } } }
				: Range(c.bg, blocks, new v { aif = StatusCode.Code2, b = new FilterCondition.ValueUnion { UShortValue = ports[0] } }, new v { aif = StatusCode.Code2, b = new FilterCondition.ValueUnion { UShortValue = ports[1] } }));
		}
		foreach (var text in filter.Addresses)
		{
			var bounds = text.Split('-').Select(part => AddressValue(part, blocks)).ToArray();
			conditions.Add(bounds.Length == 1 ? new aa { a = c.RemoteAddress, b = c.Equal, c = new FilterCondition { ValueType = bounds[0].aif, Value = bounds[0].b } } : Range(c.RemoteAddress, blocks, bounds[0], bounds[1]));
		}
		var size = Marshal.SizeOf<aa>();
		var array = Alloc(blocks, Math.Max(1, conditions.Count) * size);
		for (var index = 0; index < conditions.Count; index++)
		{
			Marshal.StructureToPtr(conditions[index], array + index * size, false);
		}
		var weight = filter.Weight.HasValue ? new v { aif = StatusCode.Code1, b = new FilterCondition.ValueUnion { ByteValue = filter.Weight.Value } } : new v();
		return new x
		{
			a = filter.Key, b = new t { a = filter.Name, b = filter.Description }, c = filter.Flags, d = KeyPointer(blocks, filter.Provider), e = Blob(blocks, filter.Data),
			f = filter.Layer, g = filter.SubLayer, h = weight, i = (uint)conditions.Count, j = array, k = new FilterAction { Type = filter.Action }, n = filter.Id, o = weight
		};
	}

	static aa Range(Guid field, List<KeyValuePair<IntPtr, Type>> blocks, v lower, v upper)
	{
		var range = Hand(blocks, new ValueRange { Lower = lower, Upper = upper }, false);
		return new aa { a = field, b = c.Range, c = new FilterCondition { ValueType = StatusCode.Code258, Value = new FilterCondition.ValueUnion { PtrValue12 = range } } };
	}

	static v AddressValue(string text, List<KeyValuePair<IntPtr, Type>> blocks)
	{
		var bytes = IPAddress.Parse(text).GetAddressBytes();
		if (bytes.Length == 4)
		{
			return new v { aif = StatusCode.Code3, b = new FilterCondition.ValueUnion { UIntValue = BitConverter.ToUInt32(bytes.Reverse().ToArray(), 0) } };
		}
		var data = Alloc(blocks, 16);
		Marshal.Copy(bytes, 0, data, 16);
		return new v { aif = StatusCode.Code11, b = new FilterCondition.ValueUnion { PtrValue2 = data } };
	}

	static Store Read()
	{
		lock (sync)
		{
			var path = StoreFile;
			return File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
		}
	}

	static void Write(Store store)
	{
		lock (sync)
		{
			var path = Path.GetFullPath(StoreFile);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			AtomicFileWriter.WriteAllTextAtomic(path, JsonConvert.SerializeObject(store, Formatting.Indented));
		}
	}

	static Store Transaction(IntPtr engineHandle)
	{
		lock (sync)
		{
			return sessions.TryGetValue(engineHandle, out var transaction) ? transaction : null;
		}
	}

	/// <summary>
	/// What the session sees: its transaction's copy, or the file.
	/// </summary>
	static Store View(IntPtr engineHandle) => Transaction(engineHandle) ?? Read();

	/// <summary>
	/// Applies a change to the session's transaction, or on its own to the file.
	/// </summary>
	static EngineStatus Change(IntPtr engineHandle, Func<Store, EngineStatus> change)
	{
		var transaction = Transaction(engineHandle);
		if (transaction != null)
		{
			return change(transaction);
		}
		if (!transactionLock.Wait(TimeSpan.FromSeconds(30)))
		{
			return TIMEOUT;
		}
		try
		{
			var store = Read();
			var status = change(store);
			if (status == EngineStatus.Success)
			{
				Write(store);
			}
			return status;
		}
		finally
		{
			transactionLock.Release();
		}
	}

	static byte[] Bytes(ByteBlob blob)
	{
		var data = new byte[blob.Size];
		if (blob.Size > 0)
		{
			Marshal.Copy(blob.Data, data, 0, data.Length);
		}
		return data;
	}

	static Guid? Key(IntPtr pointer) => pointer == IntPtr.Zero ? (Guid?)null : Marshal.PtrToStructure<Guid>(pointer);

	static IntPtr KeyPointer(List<KeyValuePair<IntPtr, Type>> blocks, Guid? key) => key.HasValue ? Hand(blocks, key.Value, false) : IntPtr.Zero;

	static ByteBlob Blob(List<KeyValuePair<IntPtr, Type>> blocks, byte[] data)
	{
		data = data ?? new byte[0];
		var block = Alloc(blocks, data.Length);
		Marshal.Copy(data, 0, block, data.Length);
		return new ByteBlob { Size = (uint)data.Length, Data = block };
	}

	static IntPtr Alloc(List<KeyValuePair<IntPtr, Type>> blocks, int size)
	{
		var block = Marshal.AllocHGlobal(Math.Max(1, size));
		blocks.Add(new KeyValuePair<IntPtr, Type>(block, null));
		return block;
	}

	/// <summary>
	/// A record in native memory; one holding strings is destroyed before it is freed.
	/// </summary>
	static IntPtr Hand<T>(List<KeyValuePair<IntPtr, Type>> blocks, T value, bool holdsStrings = true) where T : struct
	{
		var block = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
		Marshal.StructureToPtr(value, block, false);
		blocks.Add(new KeyValuePair<IntPtr, Type>(block, holdsStrings ? typeof(T) : null));
		return block;
	}

	static void Keep(IntPtr memory, List<KeyValuePair<IntPtr, Type>> blocks)
	{
		lock (sync)
		{
			handedOut[memory] = blocks;
		}
	}
}
#endif
