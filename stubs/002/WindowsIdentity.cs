// Stand-in for the Windows identity of a pipe client (System.Security.Principal.WindowsIdentity /
// WindowsPrincipal as PipeServer uses them), which Mono does not implement. While PipeServer runs code
// as the pipe client (NamedPipeServerStream.RunAsClient, which Mono does by switching the effective user
// id to the client's), the current identity is that user: its SID is S-1-22-1-<uid> and it counts as an
// administrator (elevated) only when the uid is 0 (root).
using System;
using System.Runtime.InteropServices;

namespace System.Security.Principal
{
    public class WindowsIdentity : IDisposable
    {
        [DllImport("libc", EntryPoint = "geteuid")]
        private static extern uint geteuid();

        private WindowsIdentity(uint uid)
        {
            Uid = uid;
            User = new SecurityIdentifier("S-1-22-1-" + uid);
        }

        public uint Uid { get; }

        public SecurityIdentifier User { get; }

        /// <summary>
        /// The identity the thread runs as (inside RunAsClient: the pipe client's). The user switch
        /// cannot be told apart from running as oneself here, so ifImpersonating changes nothing.
        /// </summary>
        public static WindowsIdentity GetCurrent(bool ifImpersonating) => new WindowsIdentity(geteuid());

        public static WindowsIdentity GetCurrent() => new WindowsIdentity(geteuid());

        public void Dispose()
        {
        }
    }

    public class WindowsPrincipal
    {
        private readonly WindowsIdentity identity;

        public WindowsPrincipal(WindowsIdentity identity)
        {
            this.identity = identity;
        }

        public bool IsInRole(WindowsBuiltInRole role) => role == WindowsBuiltInRole.Administrator && identity.Uid == 0;
    }
}
