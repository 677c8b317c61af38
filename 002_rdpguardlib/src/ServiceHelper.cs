using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;

static partial class ServiceHelper
{
	#region Privates
		
	/// <summary>
	/// Field order and sizes must match the native service config layout that QueryServiceConfig
	/// fills.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct ServiceConfig
	{
		public uint ServiceType;
		public uint StartType;
		public uint ErrorControl;
		public IntPtr BinaryPathName;
		public IntPtr LoadOrderGroup;
		public uint TagId;
		public IntPtr Dependencies;
		public IntPtr ServiceStartName;
		public IntPtr DisplayName;
	}
	
	/// <summary>
	/// Must match the native process status layout exactly. QueryServiceStatusEx is passed this
	/// struct's size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct ServiceStatusProcess
	{
		public int ServiceType;
		public int CurrentState;
		public int ControlsAccepted;
		public int Win32ExitCode;
		public int ServiceSpecificExitCode;
		public int CheckPoint;
		public int WaitHint;
		public int ProcessId;
		public int ServiceFlags;
	}

#if !HOST_STANDINS
	[DllImport("advapi32.dll", EntryPoint = "QueryServiceConfig", SetLastError = true, CharSet = CharSet.Unicode)]
	private static extern bool QueryServiceConfig([In] System.Runtime.InteropServices.SafeHandle service, [In] IntPtr buffer, [In] System.Int32 bufferSize, [Out] out System.Int32 bytesNeeded);
	
	[DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig", SetLastError = true, CharSet = CharSet.Unicode)]
	private static extern bool ChangeServiceConfig([In] System.Runtime.InteropServices.SafeHandle service, [In] UInt32 serviceType, [In] UInt32 startType, [In] UInt32 errorControl, [In][MarshalAs(UnmanagedType.LPWStr)] System.String binaryPathName, [In][MarshalAs(UnmanagedType.LPWStr)] System.String loadOrderGroup, [In] IntPtr tagId, [In][MarshalAs(UnmanagedType.LPWStr)] System.String dependencies, [In][MarshalAs(UnmanagedType.LPWStr)] System.String serviceStartName, [In][MarshalAs(UnmanagedType.LPWStr)] System.String password, [In][MarshalAs(UnmanagedType.LPWStr)] System.String displayName);
	
	[DllImport("advapi32.dll", EntryPoint = "QueryServiceStatusEx", SetLastError = true)]
	private static extern bool QueryServiceStatusEx([In] System.Runtime.InteropServices.SafeHandle service, [In] int infoLevel, [Out] out ServiceStatusProcess status, [In] int bufferSize, [Out] out int bytesNeeded);
	
	[DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true)]
	private static extern Microsoft.Win32.SafeHandles.SafeProcessHandle OpenProcess(uint desiredAccess, [MarshalAs(UnmanagedType.Bool)] bool inheritHandle, int processId);
	
	[DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageName", SetLastError = true, CharSet = CharSet.Unicode)]
	private static extern bool QueryFullProcessImageName([In] Microsoft.Win32.SafeHandles.SafeProcessHandle process, [In] int flags, [Out] StringBuilder exeName, [In][Out] ref int size);
#endif

	private static readonly TimeSpan startTimeout = TimeSpan.FromMinutes(2);

	/// <summary>
	/// Polls every 250 ms for up to two minutes. It returns on any state other than StartPending,
	/// including Stopped, so callers must check the final status.
	/// </summary>
	public static void WaitForServiceStart(ServiceController service)
	{
		var sw = Stopwatch.StartNew();
		while (true)
		{
			service.Refresh();
			if (service.Status != ServiceControllerStatus.StartPending)
				break;
			if (sw.Elapsed >= startTimeout)
				throw new ServiceTimeoutException(StringTable.bj(50825) + String.Format(StringTable.bj(50906), startTimeout.TotalSeconds) + StringTable.bj(50890) + ErrorLogger.blb + StringTable.bj(50929));
			Thread.Sleep(250);
		}
	}

	private static string DescribeFailure(DateTime since, long? lastRecordId, int errorCode, int exitCode = 0)
	{
		// Read first, so the fallback text below is used only when no matching event exists.
		var crashEventInfo = ReadLastCrashEvent();

		string howToFix = null;
		// The event counts only if it is no older than since and newer than lastRecordId. Since is
		// compared against a UTC time, so it must be UTC.
		if (crashEventInfo.Time.HasValue && crashEventInfo.Time.GetValueOrDefault() >= since && (!lastRecordId.HasValue || crashEventInfo.RecordId > lastRecordId))
			howToFix = crashEventInfo.Message;
		if (String.IsNullOrWhiteSpace(howToFix))
			howToFix = StringTable.bj(50920) + ErrorLogger.blb + StringTable.bj(51146);
		if (errorCode != 0)
			howToFix += String.Format(StringTable.bj(53079), errorCode) + new Win32Exception(errorCode).Message;
		if (exitCode != 0)
			howToFix += String.Format(StringTable.bj(53065), exitCode);
		// Line breaks are flattened so the result stays on one line.
		return howToFix.Replace('\r', ' ').Replace('\n', ' ');
	}

	private static (long? RecordId, DateTime? Time, string Message) ReadLastCrashEvent()
	{
		try
		{
			// Reverse direction makes the first event read the newest match.
			using (EventLogReader reader = new EventLogReader(new EventLogQuery(ErrorLogger.blb, PathType.LogName, StringTable.bj(53173) + ErrorLogger.blb + StringTable.bj(46319) + string.Format(StringTable.bj(46359), 1) + string.Format(StringTable.bj(46336), 2)) { ReverseDirection = true }))
			using (EventRecord eventRecord = reader.ReadEvent(TimeSpan.FromMilliseconds(200)))
			{
				if (eventRecord == null)
					return (null, null, null);

				// The message comes only from event id 1 that has at least two properties.
				// Otherwise it is null and the caller falls back.
				string eventMessage = eventRecord.Id == 1 && eventRecord.Properties.Count > 1 ? (eventRecord.Properties[1].Value as string) : null;
				return (eventRecord.RecordId, eventRecord.TimeCreated?.ToUniversalTime(), eventMessage);
			}
		}
		catch (Exception)
		{
			// Any read failure gives all nulls, which DescribeFailure treats as no event.
			return default;
		}
	}

	public static string GetQuotedFullPath(string path)
	{
		// Only an existing, rooted path is accepted, so the full path cannot depend on the current
		// directory.
		if (!Path.IsPathRooted(path) || !File.Exists(path))
			throw new FileNotFoundException(StringTable.bj(46447), path);

		return StringTable.bj(46526) + Path.GetFullPath(path) + StringTable.bj(46526);
	}

	public static void SetServicePath(string path)
	{
		if (string.IsNullOrWhiteSpace(path))
			throw new ArgumentException(StringTable.bj(46520));

		using (var service = new ServiceController(StringTable.bj(46538)))
		using (var handle = service.ServiceHandle)
		{
			// The path is changed only while the service is stopped.
			if (service.Status != ServiceControllerStatus.Stopped)
				throw new InvalidOperationException(StringTable.bj(46560));

			// 0xffffffff, https://learn.microsoft.com/en-us/windows/win32/api/winsvc/nf-winsvc-changeserviceconfiga#parameters
			const uint noChange = uint.MaxValue;
			// The noChange values and null strings leave every other setting as it is. Only the
			// binary path is replaced.
			if (!ChangeServiceConfig(handle, noChange, noChange, noChange, path, null, IntPtr.Zero, null, null, null, null))
				throw new Win32Exception();
		}
		// The setting is read back and must match exactly, character for character.
		if (!string.Equals(f(), path, StringComparison.Ordinal))
			throw new InvalidOperationException(StringTable.bj(45601));
	}

	public static void VerifyServiceProcess(string path)
	{
		if (!string.Equals(f(), GetQuotedFullPath(path), StringComparison.OrdinalIgnoreCase))
			throw new InvalidOperationException(StringTable.bj(45686));

		using (var service = new ServiceController(StringTable.bj(45749)))
		using (var handle = service.ServiceHandle)
		{
			// Info level 0 requests the process status struct, which carries the process id.
			if (!QueryServiceStatusEx(handle, 0, out ServiceStatusProcess status, Marshal.SizeOf<ServiceStatusProcess>(), out _))
				throw new Win32Exception();

			// State 4 means running. A zero id means there is no process to inspect.
			if (status.CurrentState != 4 || status.ProcessId == 0)
				throw new InvalidOperationException(StringTable.bj(45733));

			// 4096 is limited query access, which is enough to read the image name.
			using (var process = OpenProcess(4096, false, status.ProcessId))
			{
				if (process.IsInvalid)
					throw new Win32Exception();

				// 32768 characters covers extended-length paths. Capacity is passed in and returns
				// the actual length.
				var buffer = new StringBuilder(32768);
				var capacity = buffer.Capacity;
				if (!QueryFullProcessImageName(process, 0, buffer, ref capacity))
					throw new Win32Exception();

				// The running image must be the same file as the configured path, compared without
				// regard to case.
				if (!string.Equals(buffer.ToString(), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
					throw new InvalidOperationException(StringTable.bj(45811));
			}
		}
	}

	#endregion
}
