// Stand-in for the kernel32 CreateNamedPipe call of PipeServer (a Windows named pipe with a security
// descriptor): the pipe is one of Mono's own named pipes (System.IO.Pipes), reachable on this machine by
// a NamedPipeClientStream with the same name. The security descriptor has no equivalent here; who may
// send which command is still decided per request by PipeServer (RunAsClient) and FramedStream.
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;

internal static class NamedPipeStandIn
{
    public static NamedPipeServerStream Create(string name, bool firstInstance)
    {
        const string prefix = @"\\.\pipe\";
        var bare = name.StartsWith(prefix) ? name.Substring(prefix.Length) : name;
        var pipe = new NamedPipeServerStream(bare, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 65536, 65536);
        // Every local user may connect (the Windows pipe let interactive users read and write);
        // what each may send is checked per request.
        chmod(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + bare), 438);
        return pipe;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int chmod(string path, uint mode);
}
