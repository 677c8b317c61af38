// The few libc calls the kernel32/advapi32 stand-ins (NativeFileOps.cs, NativeService.cs) are built
// on: lstat, readlink, chmod, chown, rename. Errors are left in errno (SetLastError), so
// Marshal.GetLastWin32Error reads them as the Windows callers expect; SetLastError leaves a Windows
// error code there the same way (AuditPolicyNative.cs).
#if HOST_STANDINS
using System;
using System.Runtime.InteropServices;
using System.Text;

internal static class NativeLibc
{
    internal struct FileStatus
    {
        public ulong Device;
        public ulong Inode;
        public uint Mode;
        public uint Links;
        public uint UserId;
        public uint GroupId;

        public bool IsDirectory => (Mode & 0xF000) == 0x4000;

        public bool IsLink => (Mode & 0xF000) == 0xA000;

        public bool IsRegular => (Mode & 0xF000) == 0x8000;
    }

    [DllImport("libc", EntryPoint = "lstat", SetLastError = true)]
    private static extern int lstat(string path, byte[] buffer);

    [DllImport("libc", EntryPoint = "readlink", SetLastError = true)]
    private static extern long readlink(string path, byte[] buffer, ulong size);

    [DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
    public static extern int Chmod(string path, uint mode);

    [DllImport("libc", EntryPoint = "chown", SetLastError = true)]
    public static extern int Chown(string path, int owner, int group);

    [DllImport("libc", EntryPoint = "rename", SetLastError = true)]
    public static extern int Rename(string oldPath, string newPath);

    [DllImport("libc", EntryPoint = "__errno_location")]
    private static extern IntPtr errno_location();

    [DllImport("libc", EntryPoint = "getpid", SetLastError = true)]
    private static extern int getpid();

    /// <summary>
    /// Leaves a Windows error code for Marshal.GetLastWin32Error: errno is set, then a call that
    /// never changes errno is made with SetLastError, which records it.
    /// </summary>
    public static void SetLastError(int code)
    {
        Marshal.WriteInt32(errno_location(), code);
        getpid();
    }

    /// <summary>
    /// struct stat as Linux lays it out on x86-64 and on the generic (arm64) ABI.
    /// </summary>
    public static bool LStat(string path, out FileStatus status)
    {
        var buffer = new byte[256];
        status = default;
        if (lstat(path, buffer) != 0)
            return false;
        status.Device = BitConverter.ToUInt64(buffer, 0);
        status.Inode = BitConverter.ToUInt64(buffer, 8);
        if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
        {
            status.Links = (uint)BitConverter.ToUInt64(buffer, 16);
            status.Mode = BitConverter.ToUInt32(buffer, 24);
            status.UserId = BitConverter.ToUInt32(buffer, 28);
            status.GroupId = BitConverter.ToUInt32(buffer, 32);
        }
        else
        {
            status.Mode = BitConverter.ToUInt32(buffer, 16);
            status.Links = BitConverter.ToUInt32(buffer, 20);
            status.UserId = BitConverter.ToUInt32(buffer, 24);
            status.GroupId = BitConverter.ToUInt32(buffer, 28);
        }
        return true;
    }

    public static string ReadLink(string path)
    {
        var buffer = new byte[4096];
        long length = readlink(path, buffer, (ulong)buffer.Length);
        return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
    }
}
#endif
