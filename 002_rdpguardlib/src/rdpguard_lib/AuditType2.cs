/*
 * A flag set of audit outcomes, where Success and Failure combined give SuccessAndFailure (value
 * 3).
 */
using System;

namespace rdpguard_lib
{
    [Flags]
    public enum AuditType2
    {
        None = 0,
        Success = 1,
        Failure = 2,
        SuccessAndFailure = Success | Failure,
        Unknown = 512
    }
}
