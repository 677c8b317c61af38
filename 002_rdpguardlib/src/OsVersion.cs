using System;

/// <summary>
/// Provides information regarding the operating system the service is running on.
/// </summary>
static class OsVersion
{
	/// <summary>
	/// Whether this is Windows Vista, Windows 7, Windows Server 2008 or Windows Server 2008 R2.
	/// </summary>
	public static bool IsWindows7
	{
		// Major 6 with minor 0 or 1 covers the Vista and 7 generation, including the matching
		// server releases.
		get { return MajorVersion == 6 && MinorVersion <= 1; }
	}
	
	/// <summary>
	/// Whether this is at least Windows 8 or Windows Server 2012.
	/// </summary>
	public static bool IsWindows8OrGreater
	{
		// Environment.OSVersion reflects the version the process is manifested for, so later
		// releases may report 6.2.
		get { return MajorVersion > 6 || (MajorVersion == 6 && MinorVersion >= 2); }
	}
	
	#region Privates
	private static int MajorVersion
	{
		get { return Environment.OSVersion.Version.Major; }
	}

	private static int MinorVersion
	{
		get { return Environment.OSVersion.Version.Minor; }
	}
	#endregion
}
