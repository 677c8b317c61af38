/*
 * Builds a comma-separated list of the Options flags that are set, each prefixed with "+", always
 * in the same fixed order.
 */
using System;

public static class FlagExtensions
{
    public static string FlagNames(this Options options)
    {
        var result = string.Empty;
        if (options.HasFlag(Options.AccessLen))
        {
            result += "+AccessLen,";
        }
        if (options.HasFlag(Options.Blocked))
        {
            result += "+Blocked,";
        }
        if (options.HasFlag(Options.Silenced))
        {
            result += "+Silenced,";
        }
        if (options.HasFlag(Options.Firewalled))
        {
            result += "+Firewalled,";
        }
        if (options.HasFlag(Options.Log))
        {
            result += "+Log,";
        }
        if (options.HasFlag(Options.Structured))
        {
            result += "+Structured,";
        }
        if (options.HasFlag(Options.Windows))
        {
            result += "+Windows,";
        }
        // The trim removes the trailing comma, so AccessLen with Log gives "+AccessLen,+Log", and
        // no flags set gives an empty string.
        return result.TrimEnd(',', ' ');
    }
}
