/*
 * An exception that carries an integer error code, read through Code, with an optional message.
 */
using System;

internal sealed class ErrorCodeException : Exception
{
    private readonly int code;

    public int Code
    {
        get { return code; }
    }

    public ErrorCodeException(int code, string message = null)
    : base(message)
    {
        this.code = code;
    }
}
