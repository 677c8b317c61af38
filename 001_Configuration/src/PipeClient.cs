using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Configuration
{
    internal sealed partial class PipeClient
    {
        // FILE_GENERIC_READ | FILE_GENERIC_WRITE without FILE_CREATE_PIPE_INSTANCE
        private const uint PipeAccess = 0x0012019B;
        private const uint OpenExisting = 3;
        // FILE_FLAG_OVERLAPPED | SECURITY_SQOS_PRESENT | SECURITY_IDENTIFICATION
        private const uint PipeFlags = 0x40110000;
        private const uint ScManagerConnect = 1;
        private const uint ServiceQueryStatus = 4;
        private const int ScStatusProcessInfo = 0;

        private readonly object stateLock = new object();
        private NamedPipeClientStream pipe;
        private bool disconnecting;
        private int lastError;

        private readonly object sendLock = new object();
        private readonly object lifecycleLock = new object();

#if !HOST_STANDINS
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafePipeHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", EntryPoint = "GetNamedPipeServerProcessId", SetLastError = true)]
        private static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipeHandle, out uint serverProcessId);

        [DllImport("advapi32.dll", EntryPoint = "QueryServiceStatusEx", SetLastError = true)]
        private static extern bool QueryServiceStatusEx(ServiceHandle service, int infoLevel, [Out] uint[] buffer, int bufferSize, out int bytesNeeded);

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManager", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ServiceHandle OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenService", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ServiceHandle OpenService(ServiceHandle manager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle")]
        private static extern bool CloseServiceHandle(IntPtr handle);
#endif

        /// <summary>
        /// Wraps service manager and service handles so they are closed with CloseServiceHandle.
        /// Zero and -1 are treated as invalid.
        /// </summary>
        private sealed class ServiceHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public ServiceHandle() : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return CloseServiceHandle(handle);
            }
        }

        /// <summary>
        /// Carries the stream to the read thread, binding the stream of this connection rather than
        /// whatever this.pipe holds later.
        /// </summary>
        private sealed class ConnectContext
        {
            public PipeClient Owner;
            public NamedPipeClientStream PipeStream;

            internal void Run()
            {
                this.Owner.ReadLoop(this.PipeStream);
            }
        }

        public event Action<byte[]> MessageReceived;

        public event Action Disconnected;

        public event Action<Exception> ErrorOccurred;

        public event Action<string, Exception> DiagnosticReported;

        public bool IsConnected
        {
            get
            {
                lock (this.stateLock)
                {
                    return this.pipe != null;
                }
            }
        }

        public void Connect(string pipeName)
        {
            var context = new ConnectContext();
            context.Owner = this;
            lock (this.stateLock)
            {
                // Connecting is refused while a previous stream is still being closed and its
                // Disconnected handlers run. Otherwise a new connection could be set up before the
                // old one has finished tearing down.
                if (this.pipe != null || this.disconnecting)
                    return;

                SafePipeHandle handle = CreateFile(pipeName,
                    PipeAccess,
                    0,
                    IntPtr.Zero,
                    OpenExisting,
                    PipeFlags,
                    IntPtr.Zero);

                if (handle.IsInvalid)
                {
                    int error = Marshal.GetLastWin32Error();
                    handle.Dispose();
                    // Only a change in the error code is reported, so repeated connect attempts
                    // that keep failing the same way produce one diagnostic. It is reset to 0 on
                    // success so the next failure is reported again.
                    if (error != this.lastError)
                    {
                        this.lastError = error;
                        this.RaiseDiagnostic(
                            StringLookup.dna(7969),
                            new Win32Exception(error));
                    }

                    return;
                }

                try
                {
                    using (ServiceHandle manager = OpenSCManager(null, null, ScManagerConnect))
                    {
                        if (manager.IsInvalid)
                            throw new Win32Exception(Marshal.GetLastWin32Error());

                        using (ServiceHandle service = OpenService(manager, StringLookup.dna(7914), ServiceQueryStatus))
                        {
                            // SERVICE_STATUS_PROCESS is nine DWORDs, so 9 uints make the 36-byte
                            // buffer passed below.
                            uint[] status = new uint[9];
                            if (service.IsInvalid)
                                throw new Win32Exception(Marshal.GetLastWin32Error());

                            uint serverProcessId;
                            int bytesNeeded;
                            if (!GetNamedPipeServerProcessId(handle, out serverProcessId) ||
                                !QueryServiceStatusEx(service, ScStatusProcessInfo, status, 36, out bytesNeeded))
                                throw new Win32Exception(
                                    Marshal.GetLastWin32Error());
                            // The pipe's server process must be the process the service manager
                            // reports for the service. status[7] is dwProcessId, the eighth field
                            // of SERVICE_STATUS_PROCESS. A zero id is rejected because a stopped
                            // service also reports zero.
                            if (serverProcessId == 0 || serverProcessId != status[7])
                                throw new UnauthorizedAccessException(StringLookup.dna(7929) +
                                                                      string.Format(
                                                                          StringLookup.dna(7711),
                                                                          serverProcessId,
                                                                          status[7]));
                        }

                        // The handle from CreateFile is already connected and was opened with
                        // FILE_FLAG_OVERLAPPED, hence isConnected and isAsync are true. From here
                        // the stream owns the handle.
                        context.PipeStream =
                            new NamedPipeClientStream(PipeDirection.InOut,
                                true,
                                true,
                                handle);
                        this.pipe = context.PipeStream;
                        this.lastError = 0;
                        // The read loop runs on a background thread so it does not keep the
                        // process alive at exit.
                        new Thread(context.Run)
                        {
                            IsBackground = true
                        }.Start();
                    }
                }
                catch
                {
                    // Any failure, from the service checks through starting the thread, releases
                    // the pipe handle before rethrowing, so no connection is left half set up.
                    handle.Dispose();
                    throw;
                }
            }
        }

        public void Disconnect()
        {
            NamedPipeClientStream stream;
            lock (this.lifecycleLock)
            {
                lock (this.stateLock)
                {
                    stream = this.pipe;
                    if (stream == null)
                        return;
                    this.pipe = null;
                    this.disconnecting = true;
                }
            }

            // Closing happens outside both locks so Disconnected handlers can call back into this
            // client without deadlocking.
            this.CloseStream(stream);
        }

        private void DropConnection(NamedPipeClientStream stream)
        {
            lock (this.stateLock)
            {
                // A failure on a stream that is no longer current, such as one replaced by a later
                // Connect, is ignored. This way the current connection is not dropped by a stale
                // one.
                if (this.pipe != stream)
                    return;
                this.pipe = null;
                this.disconnecting = true;
            }

            this.CloseStream(stream);
        }

        private void CloseStream(NamedPipeClientStream stream)
        {
            try
            {
                stream.Dispose();
                var handler = this.Disconnected;
                if (handler == null)
                    return;
                handler();
            }
            finally
            {
                // The flag is cleared in finally so a throwing Disconnected handler cannot block
                // every later Connect.
                lock (this.stateLock)
                {
                    this.disconnecting = false;
                }
            }
        }

        /// <summary>
        /// Handler exceptions are swallowed so a faulty subscriber cannot break the read loop or
        /// the caller that reported the error.
        /// </summary>
        private void RaiseError(Exception error)
        {
            try
            {
                var handler = this.ErrorOccurred;
                if (handler == null)
                    return;

                handler(error);
            }
            catch
            {
            }
        }

        private void RaiseDiagnostic(string message, Exception error)
        {
            try
            {
                var handler = this.DiagnosticReported;
                if (handler == null)
                    return;
                handler(message, error);
            }
            catch
            {
            }
        }

        public void Send(byte[] data)
        {
            // Payloads must be 1 to 0x1000000 bytes (16,777,216, 16 MiB). Null and empty data are
            // rejected here.
            if (data == null ||
                data.Length < 1 ||
                data.Length > 0x1_0000_00)
                throw new InvalidDataException(
                    string.Format(
                        StringLookup.dna(7285),
                        data != null
                            ? data.Length
                            : 0) +
                    string.Format(StringLookup.dna(7213), 0x1_0000_00));
            // sendLock keeps frames from concurrent callers from interleaving on the pipe.
            // stateLock is held only long enough to read the current stream.
            lock (this.sendLock)
            {
                NamedPipeClientStream stream;
                lock (this.stateLock)
                {
                    stream = this.pipe;
                }

                if (stream == null)
                    throw new IOException(StringLookup.dna(7108));
                try
                {
                    BinaryFraming.WriteFrame(stream, data);
                }
                catch (IOException)
                {
                    // A failed write leaves the framing in an unknown state, so the connection is
                    // dropped and Disconnected raised before the exception reaches the caller.
                    this.DropConnection(stream);
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    this.DropConnection(stream);
                    throw;
                }
            }
        }
    }
}
