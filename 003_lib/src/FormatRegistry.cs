/*
 * Lazily created single instance mapping the three formats to their names, with Unknown passed as
 * the default kind; CommandBase3 indexes it by name to parse arguments and by kind to list
 * formats.
 */
using System;
using System.Collections.Generic;

internal sealed class FormatRegistry : StringValueMap<FilterKind>
{
    private static readonly Lazy<FormatRegistry> instance = new Lazy<FormatRegistry>(() => new FormatRegistry());

    private FormatRegistry() : base(new Dictionary<FilterKind, string>
    {
        { FilterKind.Json, ResourceStrings.Lookup(59044) },
        { FilterKind.Xml, ResourceStrings.Lookup(59179) },
        { FilterKind.Csv, ResourceStrings.Lookup(59291) }
    }, FilterKind.Unknown, null)
    {
    }

    public static FormatRegistry Instance => instance.Value;
}
