/*
 * Captures live packets from one network interface with Pcap.Net and passes each IPv4 flow to the
 * base provider's Dispatch. ExecuteLoop never exits: each pass looks up the interface, opens it
 * and blocks in Listen until capture stops. It then waits three seconds, also after an exception.
 * CaptureFilter is applied in the kernel, so OnPacket only sees the configured protocols and
 * ports. The communicator field holds the open capture handle only while Listen runs.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using PcapDotNet.Core;
using PcapDotNet.Packets;
// ReSharper disable LocalizableElement

internal sealed class CaptureTask : Provider
{
	private PacketCommunicator communicator;

	protected override string Title => "PcapSniffer[" + base.Host.TypeName;

	internal CaptureTask(SettingsBase lib, bool standalone = false) : base(lib, standalone){}

	/// <summary>
	/// The watched protocols to the watched ports; in standalone mode also from them, as Dispatch
	/// reports both directions there.
	/// </summary>
	internal string CaptureFilter => "(" + string.Join(" or ", base.Host.Protocols.Select(p => p.ToString().ToLowerInvariant())) + ") and "
	                     + (base.UsesPortFilter ? "" : "dst ") + "port (" + string.Join<ushort>(" or "
	                     , base.Host.Ports) + ")";

	protected override void ExecuteLoop()
	{
		while (true)
		{
			try
			{
				if (FindDevice(out LivePacketDevice device))
					Listen(device);
				
				// The pause covers a missing device, a non-Ethernet link and a capture that
				// returned, so retries never spin.
				Thread.Sleep(3 * 1000);
			}
			catch (Exception ex)
			{
				Logger.Error($"{Title}: {ex}");
				Thread.Sleep(3 * 1000);
			}
		}
	}

	private bool FindDevice(out LivePacketDevice device)
	{
		if (null == (device = PacketDeviceLocator.FindByName(base.Host.Format.DeviceName))) // try Name first
			device = PacketDeviceLocator.FindByDescription(base.Host.Format.DeviceDescription); // falls back to Description
		
		if (null == device)
			Logger.Error(Title + ": network interface of " + base.Host.TypeName + " is not supported.");
		
		return null != device;
	}

	private void Listen(LivePacketDevice device)
	{
		// Snapshot length 65536 keeps whole frames; promiscuous mode also sees frames for other
		// hosts; 1000 is the read timeout in milliseconds. The handle is disposed when Listen
		// leaves, even on exceptions.
		using (this.communicator = device.Open(65536, PacketDeviceOpenAttributes.Promiscuous, 1000)) // read timeout
		{
			PcapDataLink dataLink = this.communicator.DataLink;
			// EthernetIpv4Extractor parses only Ethernet frames, so other link types are dropped
			// here and retried on the next pass.
			if (PcapDotNet.Packets.DataLinkKind.Ethernet != dataLink.Kind)
			{
				Logger.Error(Title + ": required Ethernet protocol is not supported.");
				return;
			}

			// This asks for 2 MB of kernel buffer; the next call lets reads return once 10 bytes
			// are queued.
			this.communicator.SetKernelBufferSize(2 * 1048576); // 1 MB = 1048576 B
			this.communicator.SetKernelMinimumBytesToCopy(10);
			this.communicator.SetFilter(this.CaptureFilter);
			Logger.Info("Listening on " + device.Description + ' ' + UShortListText.ToCsv(base.Host.Ports));
			// A count of -1 keeps receiving until the capture breaks, calling OnPacket on this
			// thread for each packet.
			this.communicator.ReceivePackets(-1, this.OnPacket);
		}
	}

	private void OnPacket(Packet packet)
	{
		if (EthernetIpv4Extractor.TryExtract(packet, out FlowInfo flow))
			base.Dispatch(flow);
	}
}
