/*
 * Captures TCP traffic on a live network device using a destination-port filter, and passes each
 * packet that PacketParser.a accepts to base.b. Run loops forever: it finds a device, opens it in
 * promiscuous mode, sets the buffer and filter, then blocks in ReceivePackets. When capture ends
 * or throws, it waits three seconds and starts again.
 */
using PcapDotNet.Core;
using PcapDotNet.Packets;
using System;
using System.Threading;

internal sealed class TransitionTable : CaptureWorkerBase
{
	protected override string DisplayName
	{
		get
		{
			return "PktCaptureTarget::" + this.ah_.p_;
		}
	}

	internal TransitionTable(EngineDescriptor descriptor, bool flag = false) : base(descriptor, flag)
	{
	}

	internal string PortFilter
	{
		get
		{
			// With w_ false and ah_.v holding 3389 and 3390, this gives "(tcp dst port 3389 or
			// 3390)"; with w_ true the parentheses are left out.
			return (this.w_ ? "" : "(") + "tcp dst port " + string.Join(" or ", this.ah_.v) + (this.w_ ? "" : ")");
		}
	}

	protected override void Run()
	{
		while (true)
		{
			try
			{
				PcapDotNet.Core.LivePacketDevice device;
				if (this.TryFindDevice(out device))
				{
					this.CaptureFrom(device);
				}
				// Also reached when capture returns, so a missing or non-Ethernet device is
				// retried every three seconds instead of spinning.
				Thread.Sleep(3000);
			}
			catch (Exception ex)
			{
                Logger.j(string.Format("{0}: Thread_DoWork exception: {1}", this.DisplayName, ex));
				Thread.Sleep(3000);
			}
		}
	}

	private bool TryFindDevice(out PcapDotNet.Core.LivePacketDevice device)
	{
		device = DeviceFinder.b(this.ah_.j.atm);
		if (device == null)
		{
			// Runs only when the lookup by ah_.j.atm found nothing.
			device = DeviceFinder.a(this.ah_.j.atn);
		}
		if (device == null)
		{
			Logger.j(string.Concat(new object[]
			{
				this.DisplayName,
				": Failed to open capture device with name ",
				this.ah_.p_,
				"! RDP-MFA WON'T WORK"
			}));
		}
		return device != null;
	}

	private void CaptureFrom(PcapDotNet.Core.LivePacketDevice device)
	{
			// Opens with a 65536-byte snapshot length and a 1000 ms read timeout.
			PacketCommunicator packetCommunicator = this.u = ((PacketDevice) device).Open(65536, PacketDeviceOpenAttributes.Promiscuous, 1000);

			try
			{
                PcapDataLink dataLink = this.u.DataLink;
				if (dataLink.Kind != DataLinkKind.Ethernet)
				{
					Logger.j(this.DisplayName + ": Work with non-Ethernet packet device is incompatible. Won't go further.");
					return;
				}
				this.u.SetKernelBufferSize(2097152);
				this.u.SetKernelMinimumBytesToCopy(10);
				this.u.SetFilter(this.PortFilter);
				Logger.m(string.Concat(new object[]
				{
					"succesfully opened ",
					device.Description,
					" with filter:   ",
					PortFormatter.b(this.ah_.v)
				}));
				this.u.ReceivePackets(-1, new HandlePacket(this.OnPacket));//-1=∞
			}
            finally
			{
				if (packetCommunicator != null)
				{
					((IDisposable) packetCommunicator).Dispose();
				}
			}
	}

	private void OnPacket(Packet packet)
	{
		CapturedPacket captured;
		if (PacketParser.a(packet, out captured))
		{
			base.b(captured);
		}
	}
}
