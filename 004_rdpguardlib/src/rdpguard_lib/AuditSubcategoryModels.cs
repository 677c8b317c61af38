/*
 * Enumerates audit subcategories and success or failure audit types that combine as flags.
 */
using System;

namespace rdpguard_lib
{
	public enum AuditSubcategory
	{
		Logon = 0,
		Unknown = -1
	};

	[Flags]
	public enum AuditType2
	{
		None = 0,
		Success = 1,
		Failure = 2,
		/// <summary>
		/// Value 3, both bits set.
		/// </summary>
		SuccessAndFailure = Success | Failure,
		Unknown = 512
	};
}
