/*
 * Declares enums for blocking methods, mail log engines, MySQL log sources and hMailServer entry
 * and service kinds, each reserving -1 for an unknown value.
 */
using System.Management;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Xml.XPath;

namespace rdpguard_lib
{
	public enum BlockMethod
	{
		/// <summary>
		/// Unlike the other enums, numbering starts at 1 here, so a default zero value matches no
		/// named member.
		/// </summary>
		Firewall = 1,
		IpSec = 2,
		Unknown = -1,
	}

	public enum LogBasedPop3EngineType
	{
		MailEnable = 0,
		Kerio = 1,
		hMailServer = 2,
		MsExchange = 3,
		Unknown = -1,
	}

	public enum LogBasedSmtpEngineType
	{
		MailEnable = 0,
		Kerio = 1,
		hMailServer = 2,
		MsExchange = 3,
		IbmDomino = 4,
		Unknown = -1,
	}

	public enum MySqlLogSource
	{
		General = 0,
		Application = 1,
		Unknown = -1,
	}

	public enum hMailServerEntryType
	{
		SENT = 0,
		RECEIVED = 1,
		UNKNOWN = -1, 
	}

	public enum hMailServerServiceType
	{
		SMTPC = 0,
		SMTPD = 1,
		POP3C = 2, 
		POP3D = 3,
		IMAPD = 4,
		APPLC = 5,
		DEBUG = 6,
		ERROR = 7,
		TCPIP = 8,
		Unknown = -1,
	}
}
