using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Raw IPv4 socket sniffer, one per local address, that hands parsed flows to handlers keyed by
/// protocol, port and direction flags.
/// </summary>
internal sealed class RawPacketListener
{
	private static readonly object instancesLock = new object();

	private static readonly Dictionary<IpAddressRange, RawPacketListener> instances = new Dictionary<IpAddressRange, RawPacketListener>();

	private readonly object syncRoot = new object();

	private readonly IpAddressRange address;

	/// <summary>
	/// Copy-on-write: Subscribe swaps in a new dictionary so Dispatch can read without a lock.
	/// </summary>
	private volatile Dictionary<int, Action<FlowInfo>[]> handlers = new Dictionary<int, Action<FlowInfo>[]>();

	private volatile bool stopping;

	private Socket socket;

	private Thread thread;

	private DateTime lastErrorLog;

	private static bool stopped;

	public RawPacketListener(IpAddressRange a)
	{
		// Only a single IPv4 address is accepted, because ReceiveLoop binds a raw IPv4 socket to
		// it.
		if (a == null || !a.IsValid || a.IsIPv6 || a.IsRange)
		{
			throw new ArgumentException(StringTable.Get(51169));
		}

		address = a;
	}

	public static RawPacketListener GetOrCreate(IpAddressRange a)
	{
		lock (instancesLock)
		{
			// After StopAll no new listener is handed out, so callers must cope with null.
			if (stopped)
			{
				return null;
			}

			if (!instances.TryGetValue(a, out RawPacketListener value))
			{
				value = new RawPacketListener(a);
				instances.Add(a, value);
			}

			return value;
		}
	}

	/// <summary>
	/// Key is protocol shifted left 16 bits, OR the port; for example TCP (6) on port 25 gives
	/// 0x60019. With d set, bit 24 marks flagged handlers and a second key with bit 25 also gets
	/// outgoing traffic from that port.
	/// </summary>
	public void Subscribe(ushort[] a, ProtocolType[] b, Action<FlowInfo> c, bool d = false)
	{
		lock (syncRoot)
		{
			// Work on a copy so a Dispatch in progress keeps a consistent snapshot.
			Dictionary<int, Action<FlowInfo>[]> dictionary = new Dictionary<int, Action<FlowInfo>[]>(handlers);
			foreach (ProtocolType item in b.Distinct())
			{
				foreach (ushort item2 in a.Distinct())
				{
					int num = ((int)item << 16) | item2;
					if (d)
					{
						num |= 16777216;
					}

					AddHandler(dictionary, num, c);
					if (d)
					{
						AddHandler(dictionary, num | 0x2000000, c);
					}
				}
			}

			handlers = dictionary;
		}
	}

	private static void AddHandler(Dictionary<int, Action<FlowInfo>[]> a, int b, Action<FlowInfo> c)
	{
		a.TryGetValue(b, out var value);
		// Distinct stops the same delegate being added twice under one key.
		a[b] = (value ?? Array.Empty<Action<FlowInfo>>()).Concat(new Action<FlowInfo>[1] { c }).Distinct()
			.ToArray();
	}

	public void Start()
	{
		lock (syncRoot)
		{
			// Starts only once, and never after StopAll has marked this listener as stopping.
			if (thread == null && !stopping)
			{
				thread = new Thread(ReceiveLoop)
				{
					IsBackground = true
				};
				thread.Start();
			}
		}
	}

	public static void StopAll()
	{
		lock (instancesLock)
		{
			stopped = true;
			foreach (RawPacketListener value in instances.Values)
			{
				lock (value.syncRoot)
				{
					value.stopping = true;
					// Disposing the socket breaks a blocking Receive so the loop can see the
					// stopping flag.
					value.socket?.Dispose();
				}
			}

			instances.Clear();
		}
	}

	private void ReceiveLoop()
	{
		byte[] array = new byte[65535];
		while (!stopping)
		{
			try
			{
				using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.IP);
				// Checked under the lock so StopAll cannot miss a socket created just as it runs.
				lock (syncRoot)
				{
					if (stopping)
					{
						break;
					}

					this.socket = socket;
				}

				socket.ExclusiveAddressUse = false;
				socket.ReceiveBufferSize = 262144;
				socket.Bind(new IPEndPoint(IpAddressConverter.ConvertToAddress(address.Start, null), 0));
				// ReceiveAll with value 3 takes every IP packet seen on the bound interface.
				socket.IOControl(IOControlCode.ReceiveAll, new byte[4] { 3, 0, 0, 0 }, null);
				Logger.Info(string.Format(StringTable.Get(50223), address));
				while (!stopping)
				{
					int num = socket.Receive(array);
					if (num == 0)
					{
						break;
					}

					Dispatch(array, num);
				}
			}
			catch (Exception value)
			{
				if (!stopping)
				{
					Logger.Error(string.Format(StringTable.Get(50288), address, value));
				}
			}
			finally
			{
				lock (syncRoot)
				{
					this.socket = null;
				}
			}

			if (!stopping)
			{
				// After a failure or a closed socket, waits three seconds and then opens a new
				// socket.
				Thread.Sleep(3000);
			}
		}
	}

	public void Dispatch(byte[] a, int b)
	{
		// Bare ACKs with no payload and no SYN, FIN or RST are dropped early.
		if (!FlowInfo.TryParse(a, 0, b, out var value) || (value.PayloadLength == 0 && !value.IsSyn && !value.IsFin && !value.IsRst))
		{
			return;
		}

		Dictionary<int, Action<FlowInfo>[]> current = handlers;
		Action<FlowInfo>[] localHandlers = null;
		Action<FlowInfo>[] flaggedHandlers = null;
		Action<FlowInfo>[] remoteHandlers = null;
		if (value.DestinationAddress == address.Start.Value)
		{
			int num = ((int)value.Protocol << 16) | value.DestinationPort;
			// Unflagged handlers see only inbound data or SYN; flagged ones also see FIN and RST.
			if (value.PayloadLength > 0 || value.IsSyn)
			{
				current.TryGetValue(num, out localHandlers);
			}

			current.TryGetValue(num | 0x1000000, out flaggedHandlers);
		}

		if (value.SourceAddress == address.Start.Value)
		{
			int key = ((int)value.Protocol << 16) | value.SourcePort;
			current.TryGetValue(key | 0x1000000 | 0x2000000, out remoteHandlers);
		}

		if (localHandlers == null && flaggedHandlers == null && remoteHandlers == null)
		{
			return;
		}

		try
		{
			// Detach is only paid for when some handler will receive the flow, since the receive
			// buffer is reused.
			value = value.Detach();
		}
		catch (Exception a2)
		{
			LogError(a2);
			return;
		}

		InvokeAll(value, localHandlers);
		InvokeAll(value, flaggedHandlers);
		// Handlers already called as flagged are skipped so a handler subscribed both ways runs
		// once per packet.
		InvokeAll(value, remoteHandlers, flaggedHandlers);
	}

	private void InvokeAll(FlowInfo a, Action<FlowInfo>[] b, Action<FlowInfo>[] c = null)
	{
		if (b == null)
		{
			return;
		}

		for (int i = 0; i < b.Length; i++)
		{
			Action<FlowInfo> action = b[i];
			if (c == null || Array.IndexOf(c, action) < 0)
			{
				try
				{
					action(a);
				}
				catch (Exception a2)
				{
					LogError(a2);
				}
			}
		}
	}

	private void LogError(Exception a)
	{
		DateTime utcNow = DateTime.UtcNow;
		// Logs at most once per minute so a failing handler cannot flood the log.
		if (!(utcNow - lastErrorLog < TimeSpan.FromMinutes(1.0)))
		{
			lastErrorLog = utcNow;
			Logger.Error(string.Format(StringTable.Get(50388), address) + string.Format(StringTable.Get(50414), a));
		}
	}
}
