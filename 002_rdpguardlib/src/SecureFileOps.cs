// on.cs
//
// File system and ACL utilities for RDPGuard.
//

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;

using Microsoft.Win32.SafeHandles;

static partial class SecureFileOps
{
	// Behavior:
	// - use SetFileInformationByHandle for replacing file

	#region Safe access

	// IMPORTANT:
	// Must use SetSecurityInfo instead of SetAccessControl or anything.
	// FileSystemSecurity.SetSecurityDescriptorBinaryForm loses owner info sometimes (bug found at least Windows Server 2008 R2).

#pragma warning disable IDE1006

#if !HOST_STANDINS
	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
#endif

	const uint FILE_LIST_DIRECTORY = 0x0001;
	const uint FILE_READ_ATTRIBUTES = 0x0080;
	const uint READ_CONTROL = 0x00020000;
	const uint MAXIMUM_ALLOWED = 0x02000000;
	const uint GENERIC_READ = 0x80000000;

	const uint OPEN_EXISTING = 3;

	const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
	const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

#if !HOST_STANDINS
	[DllImport("kernel32.dll", SetLastError = true)]
	static extern bool GetFileInformationByHandle(SafeFileHandle hFile, out FileInformation lpFileInformation);
#endif

#if !HOST_STANDINS
	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);
#endif

	const int MOVEFILE_REPLACE_EXISTING = 1;
	const int MOVEFILE_WRITE_THROUGH = 8;

#if !HOST_STANDINS
	[DllImport("kernel32.dll", SetLastError = true)]
	static extern bool SetFileInformationByHandle(SafeFileHandle hFile, int FileInformationClass, byte[] lpFileInformation, int dwBufferSize);
#endif

	const int FILE_RENAME_INFO_EX = 22;

	// https://learn.microsoft.com/ko-kr/windows/win32/api/fileapi/ns-fileapi-file_rename_info
	static bool SetActualFileName(SafeFileHandle hFile, string lpNewFileName)
	{
		byte[] bytes = Encoding.Unicode.GetBytes(System.IO.Path.GetFullPath(lpNewFileName));
		// FILE_RENAME_INFO puts Flags in 4 bytes padded to pointer size, then the RootDirectory
		// handle, then the 4-byte FileNameLength, so the name starts at 2*IntPtr.Size+4. That is
		// 20 bytes on 64-bit and 12 on 32-bit.
		int offset = (2 * IntPtr.Size) + 4;

		// The extra 2 bytes keep a UTF-16 null after the name. For "C:\a" on 64-bit that is 20 + 8
		// + 2 = 30 bytes, and FileNameLength stays 8 because the terminator is not counted.
		byte[] lpFileInformation = new byte[offset + bytes.Length + 2];
		BitConverter.GetBytes(3/*FILE_RENAME_FLAG_POSIX_SEMANTICS | FILE_RENAME_FLAG_REPLACE_IF_EXISTS*/).CopyTo(lpFileInformation, 0/*FILE_RENAME_INFO.Flags*/);
		BitConverter.GetBytes(bytes.Length).CopyTo(lpFileInformation, offset - 4/*FILE_RENAME_INFO.FileNameLength*/);
		bytes.CopyTo(lpFileInformation, offset/*FILE_RENAME_INFO.FileName*/);

		// Renaming through the handle renames the very file that was written, so a path swapped in
		// between writing and renaming is never the one moved.
		if (SetFileInformationByHandle(hFile, FILE_RENAME_INFO_EX, lpFileInformation, lpFileInformation.Length))
		{
			return true;
		}

		int error = Marshal.GetLastWin32Error();

		switch (error)
		{
			// These codes mean the rename class is not available on this system or volume.
			// Returning false lets the caller fall back to MoveFileEx, and any other error is
			// thrown.
			case 1: // ERROR_INVALID_FUNCTION
			case 50: // ERROR_NOT_SUPPORTED
			case 87: // ERROR_INVALID_PARAMETER
			case 120: // ERROR_CALL_NOT_IMPLEMENTED
				return false;
		}
		throw new Win32Exception(error);
	}

#if !HOST_STANDINS
	[DllImport("advapi32.dll")]
	static extern int GetSecurityInfo(SafeFileHandle handle, int objectType, uint securityInfo, out IntPtr ppsidOwner, out IntPtr ppsidGroup, out IntPtr ppDacl, out IntPtr ppSacl, out IntPtr ppSecurityDescriptor);

	[DllImport("advapi32.dll")]
	static extern int SetSecurityInfo(SafeFileHandle handle, int objectType, uint securityInfo, byte[] psidOwner, IntPtr psidGroup, byte[] pDacl, IntPtr pSacl);

	[DllImport("advapi32.dll")]
	static extern uint GetSecurityDescriptorLength(IntPtr pSecurityDescriptor);

	[DllImport("kernel32.dll")]
	static extern IntPtr LocalFree(IntPtr hMem);
#endif

	const uint OWNER_SECURITY_INFORMATION = 0x00000001;
	const uint DACL_SECURITY_INFORMATION = 0x00000004;
	const uint PROTECTED_DACL_SECURITY_INFORMATION = 0x80000000;

#pragma warning restore IDE1006

	/// <summary>
	/// Every ACE must be a common ACE. Access-allowed ACEs pass for any principal, and any other
	/// kind passes only for SYSTEM or Administrators. A null DACL fails.
	/// </summary>
	static bool CheckFileSecurity(FileSystemSecurity sd)
	{
		RawSecurityDescriptor rsd = new RawSecurityDescriptor(sd.GetSecurityDescriptorBinaryForm(), 0);

		if (rsd.DiscretionaryAcl == null)
		{
			return false;
		}

		foreach (GenericAce genericAce in rsd.DiscretionaryAcl)
		{
			CommonAce commonAce = genericAce as CommonAce;

			if
			(
			    commonAce == null ||
			    commonAce.AceQualifier != AceQualifier.AccessAllowed && !IsSafePrincipal(commonAce.SecurityIdentifier)
			)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Only a bare file name is accepted, not a path, and the reserved configuration and log names
	/// are refused. Null or empty input throws ArgumentException.
	/// </summary>
	static string GetFullPathForWriting(string name, bool isProtected)
	{
		if
		(
			string.IsNullOrEmpty(name) ||
			Path.GetFileName(name) != name ||
			name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
			name == CONFIGURATION ||
			name == LOGFILE
		)
		{
			throw new ArgumentException(ERROR_INVALID_FILENAME);
		}
		return Path.Combine(isProtected ? ProtectedDirectory : AppDataRoot, name);
	}

	public static string ReadText(string name, bool isProtected = false)
	{
		string path = GetFullPathForWriting(name, isProtected);
		string directory = Path.GetDirectoryName(path);

		// Ancestor handles are held open and the folder is checked before the file is touched.
		using (HandleList safeHandles = GetSafeDirectoryHandles(directory))
		using (SafeFileHandle safeDirHandle = OpenReadOnlyDirectory(directory))
		{
			CheckAccess(safeDirHandle);

			using (SafeFileHandle safeFileHandle = OpenForReadWrite(path, false, false))
			{
				CheckAccess(safeFileHandle);

				// The file must also pass the ACE rules, not only the owner and write checks.
				if (!CheckFileSecurity(GetFileSecurity(safeFileHandle)))
				{
					throw new UnauthorizedAccessException(ERROR_INSECURE_FILE);
				}

				using (FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Read))
				{
					return ReadFile(fileStream);
				}
			}
		}
	}

	public static void WriteText(string name, string text, bool isProtected = false)
	{
		string path = GetFullPathForWriting(name, isProtected);
		string directory = Path.GetDirectoryName(path);

		using (HandleList safeHandles = GetSafeDirectoryHandles(directory))
		using (SafeFileHandle safeDirHandle = OpenReadOnlyDirectory(directory))
		{
			CheckAccess(safeDirHandle);
			SaveFileOrDefault(path, false, (stream) => WriteFile(stream, text));
		}
	}

	public static void DeleteFile(string name, bool isProtected = false)
	{
		string path = GetFullPathForWriting(name, isProtected);
		string directory = Path.GetDirectoryName(path);

		using (HandleList safeHandles = GetSafeDirectoryHandles(directory))
		using (SafeFileHandle safeDirHandle = OpenReadOnlyDirectory(directory))
		{
			CheckAccess(safeDirHandle);

			if (!File.Exists(path))
			{
				return;
			}

			// The file is opened here only so the link, reparse and owner checks run before it is
			// deleted.
			using (SafeFileHandle safeFileHandle = OpenForReadWrite(path, false, false))
			{
				CheckAccess(safeFileHandle);
			}

			File.Delete(path);
		}
	}

	public static string AppDataRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SERVICENAME);
	public static string ProtectedDirectory => Path.Combine(AppDataRoot, DATADIRNAME);
	public static string StagingDirectory => Path.Combine(AppDataRoot, QUARANTINEDIRNAME);

	public static void EnsureDirectory()
	{
		using (HandleList safeHandles = GetSafeDirectoryHandles(AppDataRoot))
		{
			Directory.CreateDirectory(AppDataRoot, GetPermissions(false));
			SetSecurity(AppDataRoot, true);
		}
	}

	/// <summary>
	/// The root folder rewrites its own ACL only when it is unsafe or has unexpected ACEs. A
	/// subfolder is checked against the users-readable rule it inherits.
	/// </summary>
	static void SetSecurity(string path, bool isRoot, bool usersReadable = false)
	{
		string dataFile = Path.Combine(path, DATA);

		string content = null;

		using (SafeFileHandle safeFileHandle = OpenForReadWrite(path, true, false, usersReadable))
		{
			FileSecurity sd = GetFileSecurity(safeFileHandle);
			bool secure = IsAccessSafe(sd);

			if (isRoot)
			{
				using (FileStream fileStream = AccessFile(dataFile, !secure, out bool exists))
				{
					if (!exists)
					{
						// When the data file is missing and either the folder or the file is
						// unsafe, its content is imported and kept in memory so it can be
						// rewritten below with a fresh ACL.
						if (!secure || !IsAccessSafe(GetFileSecurity(fileStream.SafeFileHandle)))
						{
							ImportConfig(fileStream, dataFile);
							content = ReadFile(fileStream);
						}
					}

					if (!secure || !CheckFileSecurity(sd))
					{
						SetAccessControl(safeFileHandle, GetPermissions(false));
					}
				}
			}
			else if (!CheckFileSecurity(sd, usersReadable, true))
			{
				SetAccessControl(safeFileHandle, GetPermissions(usersReadable));
			}
		}

		using (SafeFileHandle safeDirHandle = OpenReadOnlyDirectory(path))
		{
			CheckAccess(safeDirHandle);

			if (content != null)
			{
				SaveFileOrDefault(dataFile, false, (stream) => WriteFile(stream, content));
			}

			if (isRoot)
			{
				Directory.CreateDirectory(Path.Combine(path, DATADIRNAME), GetPermissions(false));
				Directory.CreateDirectory(Path.Combine(path, QUARANTINEDIRNAME), GetPermissions(true));
			}

			foreach (string name in Directory.EnumerateFileSystemEntries(path))
			{
				bool replace = false;
				// Users get read access only under the quarantine folder directly beneath the
				// root, and that access carries down to everything below it.
				bool childUsersReadable = usersReadable || isRoot && string.Equals(Path.GetFileName(name), QUARANTINEDIRNAME, StringComparison.OrdinalIgnoreCase);
				bool isDirectory;

				using (SafeFileHandle safeFileHandle = OpenForReadWrite(name, null, false, childUsersReadable))
				{
					isDirectory = (GetFileInformation(safeFileHandle).Attributes & FileAttributes.Directory) != 0;

					if (!isDirectory)
					{
						FileSecurity sd = GetFileSecurity(safeFileHandle);

						if (!CheckFileSecurity(sd, childUsersReadable, false))
						{
							// A file with a safe owner is fixed in place. Otherwise its content is
							// copied into a new file with the right ACL, which replaces the old
							// one.
							if (CheckOwnerShip(sd))
							{
								SetAccessControl(safeFileHandle, GetFilePermissions(childUsersReadable));
							}
							else
							{
								replace = true;
							}
						}
					}
				}

				if (isDirectory)
				{
					// Subfolders are handled recursively after their handle above has been closed.
					SetSecurity(name, false, childUsersReadable);
				}
				else if (replace)
				{
					SaveFileOrDefault(name, childUsersReadable, (stream) =>
					{
						using (FileStream source = new FileStream(OpenForReadWrite(name, false, true), FileAccess.Read))
						{
							source.CopyTo(stream);
							stream.Flush(true);
						}
					});
				}
			}
		}
	}

	public static XmlDocument ParseXml(string s)
	{
		// barely prevent DoS; actually, the value should be limited with stream size limit
		using (XmlReader r = XmlReader.Create(new StringReader(s), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = 4194304 }))
		{
			XmlDocument xml = new XmlDocument() { XmlResolver = null };
			xml.Load(r);
			// A document whose root element has any other name is treated as corrupt.
			if (xml.DocumentElement?.Name != ROOT)
			{
				throw new InvalidDataException(ERROR_CORRUPT);
			}
			return xml;
		}
	}

	static void SaveFileOrDefault(string name, bool usersReadable, Action<FileStream> openStreamAction)
	{
		// The random suffix gives each save its own temp name, so CreateNew fails rather than
		// reusing a file that already exists.
		string temp = string.Concat(name, TEMP_SUFFIX, Guid.NewGuid().ToString("n"), EXT);

		try
		{
			// The temp file is created with its final ACL, so the data never sits on disk under
			// weaker rules before the rename.
			using (FileStream stream = new FileStream(temp, FileMode.CreateNew, FileSystemRights.FullControl, FileShare.None, 4096, FileOptions.None, GetFilePermissions(usersReadable)))
			{
				openStreamAction(stream);
				// The written handle is checked again just before it is renamed into place.
				CheckAccess(stream.SafeFileHandle);
				bool wasSet = SetActualFileName(stream.SafeFileHandle, name);

				if (wasSet)
				{
					return;
				}
			}
			// This runs only when the handle rename returned false. The temp handle is closed
			// first so MoveFileEx can move the file.
			if (!MoveFileEx(temp, name, MOVEFILE_WRITE_THROUGH | MOVEFILE_REPLACE_EXISTING))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}
		finally
		{
			// After a successful rename the temp name no longer exists. Any temp left here comes
			// from a failed or interrupted save and is removed, and the original exception still
			// propagates.
			if (File.Exists(temp))
			{
				File.Delete(temp);
			}
		}
	}

	static void CheckAccess(SafeFileHandle handle)
	{
		if (!IsAccessSafe(GetFileSecurity(handle)))
		{
			throw new UnauthorizedAccessException(ERROR_RUNNABLE_CHECK_FAIL);
		}
	}

	// NOTE:
	// - Returned value must be disposed.
	static HandleList GetSafeDirectoryHandles(string path)
	{
		string root = Path.GetFullPath(AppDataRoot).TrimEnd(Path.DirectorySeparatorChar);

		Stack<string> parents = new Stack<string>();

		// Every ancestor of the path's parent is collected. The stack makes the drive root come
		// out first, so handles are taken from the top down.
		for (string subPath = Path.GetDirectoryName(Path.GetFullPath(path)); subPath != null; subPath = Path.GetDirectoryName(subPath))
		{
			parents.Push(subPath);
		}

		HandleList lineHandles = new HandleList();

		try
		{
			foreach (string subPath in parents)
			{
				// Only folders at or under AppDataRoot must pass the owner and write-rights check.
				// Outer folders are only held open.
				bool isInRoot = string.Equals(subPath, root, StringComparison.OrdinalIgnoreCase) || subPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

				// Holding each ancestor open without FileShare.Delete keeps it from being renamed
				// or removed while the caller works below it.
				SafeFileHandle handle = isInRoot ? OpenReadOnlyDirectory(subPath) : GetFileHandle(subPath, true, FILE_LIST_DIRECTORY, FileShare.ReadWrite);
				lineHandles.Add(handle);

				if (isInRoot)
				{
					CheckAccess(handle);
				}
			}
		}
		catch
		{
			// On failure every handle opened so far is closed before the exception is rethrown.
			lineHandles.Dispose();
			throw;
		}
		return lineHandles;
	}

	#endregion

	#region Access control

	static readonly SecurityIdentifier SAFE_PRINCIPAL_SYSTEM;
	static readonly SecurityIdentifier SAFE_PRINCIPAL_ADMINISTRATORS;
	static readonly SecurityIdentifier SAFE_PRINCIPAL_USERS;

	static SecureFileOps()
	{
		SAFE_PRINCIPAL_SYSTEM = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
		SAFE_PRINCIPAL_ADMINISTRATORS = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
		SAFE_PRINCIPAL_USERS = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
	}

	static bool IsSafePrincipal(SecurityIdentifier sid)
	{
		return sid == SAFE_PRINCIPAL_SYSTEM || sid == SAFE_PRINCIPAL_ADMINISTRATORS;
	}

	/// <summary>
	/// This is like IsAccessSafe but looks only at effective, non inherit-only ACEs that grant
	/// ownership-level rights. It decides whether the service can fix the ACL in place.
	/// </summary>
	static bool CheckOwnerShip(FileSystemSecurity sd)
	{
		if (!IsSafePrincipal((SecurityIdentifier)sd.GetOwner(typeof(SecurityIdentifier))))
		{
			return false;
		}

		RawSecurityDescriptor rsd = new RawSecurityDescriptor(sd.GetSecurityDescriptorBinaryForm(), 0);

		if (rsd.DiscretionaryAcl == null)
		{
			return false;
		}

		FileSystemRights OWNERSHIP_RIGHTS = (FileSystemRights)0x100C0000; // GENERIC_ALL | WRITE_OWNER | WRITE_DAC

		foreach (GenericAce genericAce in rsd.DiscretionaryAcl)
		{
			QualifiedAce qualifiedAce = genericAce as QualifiedAce;

			if (qualifiedAce == null)
			{
				return false;
			}

			if (qualifiedAce.AceQualifier == AceQualifier.AccessAllowed && (qualifiedAce.AceFlags & AceFlags.InheritOnly) == 0 && (qualifiedAce.AccessMask & (int)OWNERSHIP_RIGHTS) != 0)
			{
				if (!IsSafePrincipal(qualifiedAce.SecurityIdentifier))
				{
					return false;
				}
			}
		}

		return true;
	}

	static string ReadFile(FileStream stream)
	{
		// Files over 4 MiB are refused before anything is read.
		if (stream.Length > 4194304)
		{
			throw new InvalidDataException(ERROR_SIZE_LARGE);
		}

		stream.Position = 0;

		// leaveOpen is true because the FileStream belongs to the caller.
		using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8, true, 4096/*set preferred read write size*/, true))
		{
			return streamReader.ReadToEnd();
		}
	}

	static void WriteFile(FileStream stream, string newConfig)
	{
		byte[] contents = new UTF8Encoding(false/*BOM is still detectable by StreamReader*/).GetBytes(newConfig);

		if (contents.Length > 4194304)
		{
			throw new InvalidDataException(ERROR_SIZE_LARGE);
		}

		// Writing starts at 0 without truncating, so the stream must be new and empty, as the temp
		// files from SaveFileOrDefault are.
		stream.Position = 0;
		stream.Write(contents, 0, contents.Length);
		stream.Flush(true);
	}

	/// <summary>
	/// Only SYSTEM or Administrators may own the object, and no other principal may hold an allow
	/// ACE with any bit of the write mask. A null DACL, or any ACE that is not a qualified ACE,
	/// counts as unsafe.
	/// </summary>
	public static bool IsAccessSafe(FileSystemSecurity sd)
	{
		if (!IsSafePrincipal((SecurityIdentifier)sd.GetOwner(typeof(SecurityIdentifier))))
		{
			return false;
		}

		RawSecurityDescriptor rsd = new RawSecurityDescriptor(sd.GetSecurityDescriptorBinaryForm(), 0);

		if (rsd.DiscretionaryAcl == null)
		{
			return false;
		}

		FileSystemRights WRITE_RIGHTS = (FileSystemRights)0x500D0156;

		foreach (GenericAce genericAce in rsd.DiscretionaryAcl)
		{
			QualifiedAce qualifiedAce = genericAce as QualifiedAce;

			if (qualifiedAce == null)
			{
				return false;
			}

			if (qualifiedAce.AceQualifier == AceQualifier.AccessAllowed && (qualifiedAce.AccessMask & (int)WRITE_RIGHTS) != 0)
			{
				if (!IsSafePrincipal(qualifiedAce.SecurityIdentifier))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// The owner and write rules are always applied first. With usersReadable, any deny rule fails,
	/// and Users must have ReadAndExecute with no propagation flags and, for a directory, container
	/// and object inheritance.
	/// </summary>
	static bool CheckFileSecurity(FileSystemSecurity sd, bool usersReadable, bool isDirectory)
	{
		if (!IsAccessSafe(sd))
		{
			return false;
		}

		if (!usersReadable)
		{
			return CheckFileSecurity(sd);
		}

		InheritanceFlags inheritance = isDirectory ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
		bool usersCanRead = false;

		foreach (FileSystemAccessRule rule in sd.GetAccessRules(true, true, typeof(SecurityIdentifier)))
		{
			if (rule.AccessControlType == AccessControlType.Deny)
			{
				return false;
			}

			if
			(
				rule.IdentityReference == SAFE_PRINCIPAL_USERS &&
				(rule.FileSystemRights & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute &&
				(rule.InheritanceFlags & inheritance) == inheritance &&
				rule.PropagationFlags == PropagationFlags.None
			)
			{
				usersCanRead = true;
			}
		}

		return usersCanRead;
	}

	static DirectorySecurity GetPermissions(bool usersReadable)
	{
		DirectorySecurity sd = new DirectorySecurity();
		sd.SetSecurityDescriptorSddlForm(BuildSddl(usersReadable, true));
		return sd;
	}

	static FileSecurity GetFilePermissions(bool usersReadable)
	{
		FileSecurity sd = new FileSecurity();
		sd.SetSecurityDescriptorSddlForm(BuildSddl(usersReadable, false));
		return sd;
	}

	static string BuildSddl(bool usersReadable, bool isDirectory)
	{
		string inheritance = isDirectory ? SDDL_INHERIT : "";
		return SDDL_PART1 + inheritance + SDDL_PART2 + inheritance + SDDL_PART3 + (usersReadable ? SDDL_USERS_PART1 + inheritance + SDDL_USERS_PART2 : "");
	}

	static void SetAccessControl(SafeFileHandle handle, FileSystemSecurity sd)
	{
		RawSecurityDescriptor rsd = new RawSecurityDescriptor(sd.GetSecurityDescriptorBinaryForm(), 0);

		byte[] owner = new byte[rsd.Owner.BinaryLength];
		rsd.Owner.GetBinaryForm(owner, 0);

		byte[] dacl = new byte[rsd.DiscretionaryAcl.BinaryLength];
		rsd.DiscretionaryAcl.GetBinaryForm(dacl, 0);

		// Object type 1 is SE_FILE_OBJECT. The protected flag drops inherited ACEs, so only the
		// given DACL applies. Owner and DACL are set in one call.
		int result = SetSecurityInfo(handle, 1, OWNER_SECURITY_INFORMATION | DACL_SECURITY_INFORMATION | PROTECTED_DACL_SECURITY_INFORMATION, owner, IntPtr.Zero, dacl, IntPtr.Zero);

		if (result != 0)
		{
			throw new Win32Exception(result);
		}

		// The result is re-read from the handle and verified, so a write that did not take effect
		// throws.
		CheckAccess(handle);
	}

	static FileSecurity GetFileSecurity(SafeFileHandle handle)
	{
		// GetSecurityInfo returns its own buffer. The finally block frees it with LocalFree after
		// the bytes have been copied into managed memory.
		int result = GetSecurityInfo(handle, 1, OWNER_SECURITY_INFORMATION | DACL_SECURITY_INFORMATION, out _, out _, out _, out _, out IntPtr pSecurityDescriptor);

		if (result != 0)
		{
			throw new Win32Exception(result);
		}

		try
		{
			byte[] bytes = new byte[GetSecurityDescriptorLength(pSecurityDescriptor)];
			Marshal.Copy(pSecurityDescriptor, bytes, 0, bytes.Length);
			FileSecurity sd = new FileSecurity();
			sd.SetSecurityDescriptorBinaryForm(bytes);
			return sd;
		}
		finally
		{
			LocalFree(pSecurityDescriptor);
		}
	}
	#endregion

	#region Utilities

	static SafeFileHandle OpenReadOnlyDirectory(string path)
	{
		return GetFileHandle(path, true, GENERIC_READ | READ_CONTROL, FileShare.ReadWrite);
	}

	static SafeFileHandle OpenForReadWrite(string path, bool? isDirectory, bool skipCheck, bool usersReadable = false)
	{
		// The first open asks only for attributes and the security descriptor, which is enough to
		// inspect the object before deciding how much access to request.
		SafeFileHandle safeFileHandle = GetFileHandle(path, isDirectory, FILE_READ_ATTRIBUTES | READ_CONTROL, FileShare.ReadWrite);

		try
		{
			uint dwDesiredAccess;
			// An object that already passes the check is reopened read-only. Otherwise
			// MAXIMUM_ALLOWED is requested so the caller can rewrite its owner and DACL.
			if (!skipCheck && CheckFileSecurity(GetFileSecurity(safeFileHandle), usersReadable, isDirectory ?? (GetFileInformation(safeFileHandle).Attributes & FileAttributes.Directory) != 0))
			{
				dwDesiredAccess = GENERIC_READ | READ_CONTROL;
			}
			else
			{
				dwDesiredAccess = MAXIMUM_ALLOWED;
			}

			// FileShare.Read keeps anyone else from writing to the object while this handle is
			// open.
			return GetFileHandle(path, isDirectory, dwDesiredAccess, FileShare.Read);
		}
		finally
		{
			// Only the probe handle is closed here. The returned handle is a separate open.
			safeFileHandle.Dispose();
		}
	}

	/// <summary>
	/// Open existing file or folder; reparse points and files with several hard links are rejected
	/// </summary>
	/// <returns>Safe handle for the file or directory</returns>
	static SafeFileHandle GetFileHandle(string path, bool? isDirectory, uint dwDesiredAccess, FileShare dwShareMode)
	{
		SafeFileHandle safeFileHandle = CreateFile(path, dwDesiredAccess, dwShareMode, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_OPEN_REPARSE_POINT/* do not follow & targeting existing file only (to avoid overriding a junction) */ | FILE_FLAG_BACKUP_SEMANTICS/* directory handle is permitted */, IntPtr.Zero);

		try
		{
			if (safeFileHandle.IsInvalid)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), path);
			}

			FileInformation info = GetFileInformation(safeFileHandle);

			bool isDirectoryBuffer = (info.Attributes & FileAttributes.Directory) != 0;

			// Reparse points are refused so links and junctions are never followed. A file with
			// more than one hard link is refused because another name could reach the same data. A
			// caller that asks for a file or a directory gets only that kind.
			if ((info.Attributes & FileAttributes.ReparsePoint) != 0 || !isDirectoryBuffer && info.NumberOfLinks != 1 || isDirectory != null && isDirectory != isDirectoryBuffer)
			{
				throw new InvalidDataException(ERROR_INVALIDATION + path);
			}

			return safeFileHandle;
		}
		catch
		{
			safeFileHandle.Dispose();
			throw;
		}
	}

	static FileInformation GetFileInformation(SafeFileHandle safeFileHandle)
	{
		if (!GetFileInformationByHandle(safeFileHandle, out FileInformation info))
		{
			throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		return info;
	}
	#endregion

	sealed class HandleList : List<SafeFileHandle>, IDisposable
	{
		public void Dispose()
		{
			// Handles are closed in reverse order of opening, deepest folder first.
			for (int i = Count - 1; i >= 0; i--)
			{
				this[i].Dispose();
			}
		}
	}

	/// <summary>
	/// The field order and sizes match BY_HANDLE_FILE_INFORMATION and must not be changed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct FileInformation
	{
		public FileAttributes Attributes;
		public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
		public uint VolumeSerialNumber;
		public uint FileSizeHigh;
		public uint FileSizeLow;
		public uint NumberOfLinks;
		public uint FileIndexHigh;
		public uint FileIndexLow;
	}
}
