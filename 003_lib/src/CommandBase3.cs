/*
 * Shared argument parsing for commands whose third argument names a format and whose fourth is a
 * file path, restricted to the formats a subclass lists in Formats.
 */
using System;
using System.Linq;

internal abstract class CommandBase3 : CommandWithHelp
{
    public override ushort ArgumentCount => 4;

    protected virtual FilterKind[] Formats => new FilterKind[]
    {
        FilterKind.Json,
        FilterKind.Xml,
        FilterKind.Csv
    };

    protected virtual string FormatList => string.Join(ResourceStrings.Lookup(12728), Formats.Select(format => FormatRegistry.Instance[format].ToLower()));

    protected bool TryParseArguments(string[] args, out FilterKind format, out string path)
    {
        format = FormatRegistry.Instance[args[2]];

        path = args[3];

        // A name the registry does not know and a known format missing from Formats each set exit
        // code 1, warn, and return false; path is assigned before either check.
        if (FilterKind.Unknown == format)
        {
            Environment.ExitCode = 1;

            ConsoleWriter.WriteWarning(ResourceStrings.Lookup(12731));

            return false;
        }

        if (Formats.Contains(format) == false)
        {
            Environment.ExitCode = 1;

            ConsoleWriter.WriteWarning(ResourceStrings.Lookup(12673));

            return false;
        }

        return true;
    }
}
