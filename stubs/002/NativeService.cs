// Stand-ins for the advapi32/kernel32 calls of ServiceHelper (QueryServiceConfig, ChangeServiceConfig,
// QueryServiceStatusEx, OpenProcess, QueryFullProcessImageName), used when HOST_STANDINS is defined.
// The service's configuration and status come from the service control manager's stand-in
// (stubs/ScmStandIn.cs) through the handle ServiceController.ServiceHandle gives
// (ScmServiceHandle). A process handle carries the process id; its image is the program the
// process runs under Mono (read from /proc/<id>/cmdline: the first .exe argument that is not
// mono-service itself).
#if HOST_STANDINS
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32.SafeHandles;

static partial class ServiceHelper
{
	private static bool QueryServiceConfig(SafeHandle service, IntPtr buffer, int bufferSize, out int bytesNeeded)
	{
		string path = ScmStandIn.Load(((ScmServiceHandle)service).Name).BinaryPath ?? string.Empty;
		int size = Marshal.SizeOf<ServiceConfig>();
		bytesNeeded = size + (path.Length + 1) * 2;
		if (buffer == IntPtr.Zero || bufferSize < bytesNeeded)
			return false;
		// The path follows the structure in the same buffer, as the native call lays it out.
		IntPtr text = buffer + size;
		Marshal.Copy((path + "\0").ToCharArray(), 0, text, path.Length + 1);
		Marshal.StructureToPtr(new ServiceConfig { ServiceType = 0x10, BinaryPathName = text }, buffer, false);
		return true;
	}

	/// <summary>
	/// The code changes only the binary path (every other argument is its no-change value).
	/// </summary>
	private static bool ChangeServiceConfig(SafeHandle service, uint serviceType, uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName)
	{
		string name = ((ScmServiceHandle)service).Name;
		ScmStandIn.State state = ScmStandIn.Load(name);
		if (binaryPathName != null)
			state.BinaryPath = binaryPathName;
		ScmStandIn.Save(name, state);
		return true;
	}

	private static bool QueryServiceStatusEx(SafeHandle service, int infoLevel, out ServiceStatusProcess status, int bufferSize, out int bytesNeeded)
	{
		string name = ((ScmServiceHandle)service).Name;
		bytesNeeded = Marshal.SizeOf<ServiceStatusProcess>();
		status = new ServiceStatusProcess
		{
			ServiceType = 0x10,
			CurrentState = (int)ScmStandIn.GetStatus(name),
			ProcessId = ScmStandIn.GetProcessId(name)
		};
		return true;
	}

	private static SafeProcessHandle OpenProcess(uint desiredAccess, bool inheritHandle, int processId)
	{
		return new SafeProcessHandle(ScmStandIn.IsAlive(processId) ? new IntPtr(processId) : IntPtr.Zero, false);
	}

	private static bool QueryFullProcessImageName(SafeProcessHandle process, int flags, StringBuilder exeName, ref int size)
	{
		string proc = "/proc/" + process.DangerousGetHandle().ToInt64();
		string[] args;
		try
		{
			args = File.ReadAllText(proc + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
		}
		catch (IOException)
		{
			return false;
		}
		string image = args.Skip(1).FirstOrDefault(a => !a.StartsWith("-") && a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !Path.GetFileName(a).StartsWith("mono-service", StringComparison.OrdinalIgnoreCase));
		if (image == null)
			return false;
		image = Path.GetFullPath(Path.Combine(NativeLibc.ReadLink(proc + "/cwd") ?? "/", image));
		if (image.Length >= size)
			return false;
		exeName.Clear().Append(image);
		size = image.Length;
		return true;
	}
}
#endif
