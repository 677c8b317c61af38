using System;
using System.IO;

/// <summary>
/// Names, messages and security descriptors used by SecureFileOps, and the opening of the folder's
/// data file.
/// </summary>
static partial class SecureFileOps
{
	/// <summary>
	/// Folder under the common application data folder. The environment variable SERVICE_HOME, when
	/// set to a full path, is used as the folder instead (Path.Combine keeps a rooted second part).
	/// </summary>
	static readonly string SERVICENAME = Environment.GetEnvironmentVariable("SERVICE_HOME") is string home && home.Length > 0 ? home : ProductInfo.Name;

	const string DATADIRNAME = "data";
	const string QUARANTINEDIRNAME = "public";
	const string DATA = "data.xml";
	const string CONFIGURATION = DATA;
	const string LOGFILE = "service.log";
	const string ROOT = "data";
	const string TEMP_SUFFIX = ".";
	const string EXT = ".tmp";

	const string ERROR_INVALID_FILENAME = "Invalid file name";
	const string ERROR_INSECURE_FILE = "The file has unsafe permissions";
	const string ERROR_CORRUPT = "The file is corrupt";
	const string ERROR_RUNNABLE_CHECK_FAIL = "The file cannot be run safely";
	const string ERROR_SIZE_LARGE = "The file is too large";
	const string ERROR_INVALIDATION = "Link, junction or unexpected object: ";

	// Full access for SYSTEM and Administrators; read access for Users where asked.
	const string SDDL_INHERIT = "OICI";
	const string SDDL_PART1 = "O:BAG:SYD:PAI(A;";
	const string SDDL_PART2 = ";FA;;;SY)(A;";
	const string SDDL_PART3 = ";FA;;;BA)";
	const string SDDL_USERS_PART1 = "(A;";
	const string SDDL_USERS_PART2 = ";FR;;;BU)";

	/// <summary>
	/// Opens the folder's data file (created empty when missing); exists tells whether it was there.
	/// With recreate set, an existing file that cannot be trusted is read and rewritten later by the
	/// caller.
	/// </summary>
	static FileStream AccessFile(string path, bool recreate, out bool exists)
	{
		exists = File.Exists(path);
		return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
	}

	/// <summary>
	/// A data file that was not there yet starts as an empty data document.
	/// </summary>
	static void ImportConfig(FileStream stream, string path)
	{
		if (stream.Length == 0)
		{
			WriteFile(stream, "<" + ROOT + " />");
			stream.Position = 0;
		}
	}
}
