// Stand-ins for the kernel32/advapi32 calls of SecureFileOps (CreateFile, GetFileInformationByHandle,
// MoveFileEx, SetFileInformationByHandle, GetSecurityInfo, SetSecurityInfo,
// GetSecurityDescriptorLength, LocalFree), used when HOST_STANDINS is defined.
// - A file is opened through Mono's FileStream (its handle is a real file descriptor, usable by the
//   caller's own FileStream); a folder or a link gets a handle that only names its path. A handle's
//   path is read back from /proc/self/fd for a file.
// - File identity (attributes, link count, volume and index) comes from lstat; a symbolic link reads
//   as a reparse point.
// - Security: the Unix owner and mode bits are the security descriptor. Owner root reads as
//   Administrators, with SYSTEM and Administrators holding the owner's bits; another owner or group
//   reads as the Unix SID S-1-22-1-<uid> / S-1-22-2-<gid>; the other users' bits are Users'. Setting
//   a descriptor sets the owner (chown) and the mode bits from its allow entries the same way.
// - Renames (by handle or MoveFileEx) are rename(2), which replaces the target as
//   MOVEFILE_REPLACE_EXISTING and POSIX rename semantics do.
#if HOST_STANDINS
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;

static partial class SecureFileOps
{
	static readonly Dictionary<long, string> pathHandles = new Dictionary<long, string>();

	static readonly Dictionary<IntPtr, int> descriptorLengths = new Dictionary<IntPtr, int>();

	static readonly SecurityIdentifier UNIX_USERS = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

	static SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile)
	{
		string path = Path.GetFullPath(lpFileName);
		if (!NativeLibc.LStat(path, out NativeLibc.FileStatus status))
		{
			return new SafeFileHandle(new IntPtr(-1), false);
		}
		if (!status.IsRegular)
		{
			// One handle value per path, so the table stays as small as the set of folders used.
			lock (pathHandles)
			{
				foreach (KeyValuePair<long, string> entry in pathHandles)
				{
					if (entry.Value == path)
					{
						return new SafeFileHandle(new IntPtr(entry.Key), false);
					}
				}
				long value = 0x40000000 + pathHandles.Count;
				pathHandles[value] = path;
				return new SafeFileHandle(new IntPtr(value), false);
			}
		}
		bool write = (dwDesiredAccess & (MAXIMUM_ALLOWED | 0x40000000 | 0x2 | 0x4)) != 0;
		FileStream stream;
		try
		{
			stream = new FileStream(path, FileMode.Open, write ? FileAccess.ReadWrite : FileAccess.Read, dwShareMode);
		}
		catch (UnauthorizedAccessException) when (dwDesiredAccess == MAXIMUM_ALLOWED)
		{
			stream = new FileStream(path, FileMode.Open, FileAccess.Read, dwShareMode);
		}
		// The handle outlives this stream: the caller owns and closes it.
		GC.SuppressFinalize(stream);
		return stream.SafeFileHandle;
	}

	static string PathOf(SafeFileHandle handle)
	{
		long value = handle.DangerousGetHandle().ToInt64();
		lock (pathHandles)
		{
			if (pathHandles.TryGetValue(value, out string path))
			{
				return path;
			}
		}
		return NativeLibc.ReadLink("/proc/self/fd/" + value);
	}

	static bool GetFileInformationByHandle(SafeFileHandle hFile, out FileInformation lpFileInformation)
	{
		lpFileInformation = default;
		string path = PathOf(hFile);
		if (path == null || !NativeLibc.LStat(path, out NativeLibc.FileStatus status))
		{
			return false;
		}
		lpFileInformation.Attributes = status.IsDirectory ? FileAttributes.Directory : status.IsLink ? FileAttributes.ReparsePoint : FileAttributes.Normal;
		lpFileInformation.NumberOfLinks = status.Links;
		lpFileInformation.VolumeSerialNumber = (uint)status.Device;
		lpFileInformation.FileIndexHigh = (uint)(status.Inode >> 32);
		lpFileInformation.FileIndexLow = (uint)status.Inode;
		return true;
	}

	static bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags)
	{
		return NativeLibc.Rename(lpExistingFileName, lpNewFileName) == 0;
	}

	/// <summary>
	/// Only the rename class (FILE_RENAME_INFO: the name's byte length 4 bytes before the name, the
	/// name at 2 * pointer size + 4) is used.
	/// </summary>
	static bool SetFileInformationByHandle(SafeFileHandle hFile, int FileInformationClass, byte[] lpFileInformation, int dwBufferSize)
	{
		int offset = (2 * IntPtr.Size) + 4;
		string path = PathOf(hFile);
		if (FileInformationClass != FILE_RENAME_INFO_EX || path == null)
		{
			return false;
		}
		string newName = Encoding.Unicode.GetString(lpFileInformation, offset, BitConverter.ToInt32(lpFileInformation, offset - 4));
		return NativeLibc.Rename(path, newName) == 0;
	}

	static int GetSecurityInfo(SafeFileHandle handle, int objectType, uint securityInfo, out IntPtr ppsidOwner, out IntPtr ppsidGroup, out IntPtr ppDacl, out IntPtr ppSacl, out IntPtr ppSecurityDescriptor)
	{
		ppsidOwner = ppsidGroup = ppDacl = ppSacl = ppSecurityDescriptor = IntPtr.Zero;
		string path = PathOf(handle);
		if (path == null || !NativeLibc.LStat(path, out NativeLibc.FileStatus status))
		{
			return 2; // ERROR_FILE_NOT_FOUND
		}
		SecurityIdentifier owner = status.UserId == 0 ? SAFE_PRINCIPAL_ADMINISTRATORS : new SecurityIdentifier("S-1-22-1-" + status.UserId);
		SecurityIdentifier group = new SecurityIdentifier("S-1-22-2-" + status.GroupId);
		AceFlags inherit = status.IsDirectory ? AceFlags.ObjectInherit | AceFlags.ContainerInherit : AceFlags.None;
		RawAcl dacl = new RawAcl(GenericAcl.AclRevision, 4);
		void Allow(SecurityIdentifier sid, uint bits)
		{
			int mask = (bits & 7) == 7 ? 0x1F01FF : ((bits & 4) != 0 ? 0x120089 : 0) | ((bits & 2) != 0 ? 0x120116 : 0) | ((bits & 1) != 0 ? 0x1200A0 : 0);
			if (mask != 0)
			{
				dacl.InsertAce(dacl.Count, new CommonAce(inherit, AceQualifier.AccessAllowed, mask, sid, false, null));
			}
		}
		if (status.UserId == 0)
		{
			Allow(SAFE_PRINCIPAL_SYSTEM, status.Mode >> 6);
		}
		Allow(owner, status.Mode >> 6);
		Allow(group, status.Mode >> 3);
		Allow(UNIX_USERS, status.Mode);
		RawSecurityDescriptor descriptor = new RawSecurityDescriptor(ControlFlags.SelfRelative | ControlFlags.DiscretionaryAclPresent | ControlFlags.DiscretionaryAclProtected, owner, group, null, dacl);
		byte[] bytes = new byte[descriptor.BinaryLength];
		descriptor.GetBinaryForm(bytes, 0);
		ppSecurityDescriptor = Marshal.AllocHGlobal(bytes.Length);
		Marshal.Copy(bytes, 0, ppSecurityDescriptor, bytes.Length);
		lock (descriptorLengths)
		{
			descriptorLengths[ppSecurityDescriptor] = bytes.Length;
		}
		return 0;
	}

	static uint GetSecurityDescriptorLength(IntPtr pSecurityDescriptor)
	{
		lock (descriptorLengths)
		{
			return (uint)descriptorLengths[pSecurityDescriptor];
		}
	}

	static IntPtr LocalFree(IntPtr hMem)
	{
		lock (descriptorLengths)
		{
			descriptorLengths.Remove(hMem);
		}
		Marshal.FreeHGlobal(hMem);
		return IntPtr.Zero;
	}

	static int SetSecurityInfo(SafeFileHandle handle, int objectType, uint securityInfo, byte[] psidOwner, IntPtr psidGroup, byte[] pDacl, IntPtr pSacl)
	{
		string path = PathOf(handle);
		if (path == null || !NativeLibc.LStat(path, out NativeLibc.FileStatus status))
		{
			return 2; // ERROR_FILE_NOT_FOUND
		}
		SecurityIdentifier owner = new SecurityIdentifier(psidOwner, 0);
		int uid;
		if (IsSafePrincipal(owner))
		{
			uid = 0;
		}
		else if (!owner.Value.StartsWith("S-1-22-1-") || !int.TryParse(owner.Value.Substring(9), out uid))
		{
			return 1332; // ERROR_NONE_MAPPED
		}
		uint user = 0, group = 0, others = 0;
		foreach (GenericAce ace in new RawAcl(pDacl, 0))
		{
			if (!(ace is CommonAce allow) || allow.AceQualifier != AceQualifier.AccessAllowed)
			{
				continue;
			}
			int mask = allow.AccessMask;
			uint bits = ((mask & 0x10000001 | mask & unchecked((int)0x80000000)) != 0 ? 4u : 0) | ((mask & 0x50000006) != 0 ? 2u : 0) | ((mask & 0x30000020) != 0 ? 1u : 0);
			// A folder readable by someone can be listed and entered by them.
			bits |= status.IsDirectory && (bits & 4) != 0 ? 1u : 0;
			string sid = allow.SecurityIdentifier.Value;
			if (IsSafePrincipal(allow.SecurityIdentifier) ? uid == 0 : sid == "S-1-22-1-" + uid)
			{
				user |= bits;
			}
			else if (sid == "S-1-22-2-" + status.GroupId)
			{
				group |= bits;
			}
			else if (allow.SecurityIdentifier == UNIX_USERS || allow.SecurityIdentifier.IsWellKnown(WellKnownSidType.WorldSid))
			{
				others |= bits;
			}
		}
		if (NativeLibc.Chown(path, uid, -1) != 0 || NativeLibc.Chmod(path, (status.Mode & 0xE00) | user << 6 | group << 3 | others) != 0)
		{
			return 5; // ERROR_ACCESS_DENIED
		}
		return 0;
	}
}
#endif
