using System;

/// <summary>
/// Wrapper class for writing lines to the console
/// </summary>
static class ConsoleLineWriter
{
    /// <summary>
    /// Writes a string as a warning including a line feed
    /// </summary>
    /// <param name="line">String to be written</param>
    public static void WriteLine(string line)
    {
        // Every line goes to the warning stream, whatever its content.
        ConsoleWriter.WriteWarning(line + Environment.NewLine);
    }
}
