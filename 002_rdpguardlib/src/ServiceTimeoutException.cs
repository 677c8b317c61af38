using System;

/// <summary>
/// An exception type indicating the operation and/or machine in an invalid state.
/// </summary>
sealed class ServiceTimeoutException : System.InvalidOperationException
{
	/// <summary>
	/// Default constructor.
	/// </summary>
	/// <param name="error">A description of the encountered error.</param>
	/// <param name="inner">An inner exception, if any; otherwise, `null`.</param>
	public ServiceTimeoutException(string error, Exception inner = null) : base(error, inner)
	{
		// This block intentionally left blank.
	}
}
