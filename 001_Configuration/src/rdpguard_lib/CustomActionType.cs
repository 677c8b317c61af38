/*
 * Custom action kinds, numbered zero to three.
 */
using System.Windows.Forms;

namespace rdpguard_lib {
	enum CustomActionType {
		SendMail = 0,
		HttpPost,
		ProgramRun,
		AbuseIPDB,
		/// <summary>
		/// Negative, outside that zero-to-three range.
		/// </summary>
		Unknown = -1
	}
}
