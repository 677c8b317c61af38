/*
 * Starts raw packet listeners for local addresses (AutoStart) or for the configured rules,
 * skipping duplicates, and subscribes Dispatch to their packets for the host's ports and
 * protocols.
 */
using System;
using System.Linq;
using System.Net.Sockets;

internal sealed class DeviceScanTask : Provider
{
	protected override string Title => "Syslog[" + base.Host.TypeName;
	
	internal DeviceScanTask(SettingsBase lib, bool standalone = false) : base(lib, standalone){}

	protected override void ExecuteLoop()
	{
		foreach (IpAddressRange address in System.Linq.Enumerable.Distinct(base.Host.AutoStart ? DeviceValidator.LocalAddresses : base.Host.Rules))
		{
			// Only single valid IPv4 addresses can get a listener; other entries are logged and
			// skipped.
			if ((null == address) || !address.IsValid || address.IsIPv6 || address.IsRange)
			{
				Logger.Error($"[{address}] invalid protocol");
			}
			else
			{
				var listener = RawPacketListener.GetOrCreate(address);
				if (null == listener)
				{
					// A missing listener ends the loop, so later addresses get no subscription.
					return;
				}

				listener.Subscribe(base.Host.Ports, base.Host.Protocols, this.Dispatch, base.UsesPortFilter);
				listener.Start();
			}
		}
	}
}
