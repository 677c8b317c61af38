using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

static partial class ServiceHelper
{
	/// <summary>
	/// The program path the service control manager starts for the service, or null when the service
	/// is not installed.
	/// </summary>
	public static string f()
	{
		try
		{
			using (var service = new ServiceController(StringTable.bj(46538)))
			using (var handle = service.ServiceHandle)
			{
				QueryServiceConfig(handle, IntPtr.Zero, 0, out int needed);
				var buffer = Marshal.AllocHGlobal(Math.Max(needed, Marshal.SizeOf<ServiceConfig>()));
				try
				{
					if (!QueryServiceConfig(handle, buffer, needed, out needed))
						throw new Win32Exception();

					var config = Marshal.PtrToStructure<ServiceConfig>(buffer);
					return Marshal.PtrToStringUni(config.BinaryPathName);
				}
				finally
				{
					Marshal.FreeHGlobal(buffer);
				}
			}
		}
		catch (InvalidOperationException)
		{
			// ServiceController reports a service that does not exist this way.
			return null;
		}
	}

	/// <summary>
	/// Starts the service unless it runs, and waits while it is starting.
	/// </summary>
	public static void a(ServiceController service)
	{
		service.Refresh();
		if (service.Status == ServiceControllerStatus.Stopped)
			service.Start();
		WaitForServiceStart(service);
	}
}
