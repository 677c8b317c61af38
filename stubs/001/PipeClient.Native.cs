// Stand-in for the kernel32/advapi32 calls of 001's PipeClient (CreateFile, GetNamedPipeServerProcessId,
// OpenSCManager, OpenService, QueryServiceStatusEx, CloseServiceHandle), used when HOST_STANDINS is
// defined. The pipe is opened through the runtime's named pipes (Unix domain sockets under Mono);
// the pipe server's process id is read from the socket's peer credentials (SO_PEERCRED); the
// service's process id comes from the service control manager's stand-in (ServiceController.cs).
#if HOST_STANDINS
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Configuration
{
    internal sealed partial class PipeClient
    {
        private const string PipePrefix = @"\\.\pipe\";

        private static readonly Dictionary<IntPtr, string> openServices = new Dictionary<IntPtr, string>();

        private static readonly List<NamedPipeClientStream> openedStreams = new List<NamedPipeClientStream>();

        private static int nextServiceHandle = 1;

        /// <summary>
        /// Opens an existing pipe or returns an invalid handle, as CreateFile does when no server
        /// instance is listening.
        /// </summary>
        private static SafePipeHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
        {
            string name = fileName.StartsWith(PipePrefix, StringComparison.OrdinalIgnoreCase) ? fileName.Substring(PipePrefix.Length) : fileName;
            var stream = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                stream.Connect(50);
            }
            catch (Exception)
            {
                stream.Dispose();
                return new SafePipeHandle(new IntPtr(-1), true);
            }
            // The stream that made the connection owns the socket behind the handle; it is kept so
            // the handle stays usable by the caller's own stream.
            lock (openedStreams)
                openedStreams.Add(stream);
            return stream.SafePipeHandle;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PeerCredentials
        {
            public int Pid;
            public int Uid;
            public int Gid;
        }

        [DllImport("libc", EntryPoint = "getsockopt", SetLastError = true)]
        private static extern int GetSocketOption(int socket, int level, int option, out PeerCredentials value, ref int length);

        private static bool GetNamedPipeServerProcessId(SafePipeHandle pipeHandle, out uint serverProcessId)
        {
            // SOL_SOCKET = 1, SO_PEERCRED = 17 on Linux.
            int length = Marshal.SizeOf(typeof(PeerCredentials));
            if (GetSocketOption((int)pipeHandle.DangerousGetHandle(), 1, 17, out PeerCredentials credentials, ref length) != 0)
            {
                serverProcessId = 0;
                return false;
            }
            serverProcessId = (uint)credentials.Pid;
            return true;
        }

        private static ServiceHandle OpenSCManager(string machineName, string databaseName, uint desiredAccess)
        {
            return CreateServiceHandle(new IntPtr(-2));
        }

        private static ServiceHandle OpenService(ServiceHandle manager, string serviceName, uint desiredAccess)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                    controller.Refresh();
            }
            catch (InvalidOperationException)
            {
                return CreateServiceHandle(IntPtr.Zero);
            }
            lock (openServices)
            {
                var handle = new IntPtr(nextServiceHandle++);
                openServices[handle] = serviceName;
                return CreateServiceHandle(handle);
            }
        }

        /// <summary>
        /// Fills SERVICE_STATUS_PROCESS: [0] service type, [1] current state, [7] process id.
        /// </summary>
        private static bool QueryServiceStatusEx(ServiceHandle service, int infoLevel, [Out] uint[] buffer, int bufferSize, out int bytesNeeded)
        {
            bytesNeeded = 36;
            string name;
            lock (openServices)
                if (!openServices.TryGetValue(service.DangerousGetHandle(), out name))
                    return false;
            using (var controller = new ServiceController(name))
            {
                Array.Clear(buffer, 0, buffer.Length);
                buffer[0] = 0x10;
                buffer[1] = (uint)controller.Status;
                buffer[7] = (uint)controller.ProcessId;
            }
            return true;
        }

        private static bool CloseServiceHandle(IntPtr handle)
        {
            lock (openServices)
                openServices.Remove(handle);
            return true;
        }

        private static ServiceHandle CreateServiceHandle(IntPtr value)
        {
            var handle = new ServiceHandle();
            typeof(SafeHandle).GetField("handle", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(handle, value);
            return handle;
        }
    }
}
#endif
