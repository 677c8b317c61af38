using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Columns of a W3C-style log (the names of each column are in GroupTable).
/// </summary>
public enum Category3
{
    a, b, c, d, e, f, g, h, i, j, k, l, m, n, o
}

/// <summary>
/// One line of a column log read through ConfigReader: each field by the column it was found in.
/// Address is the client address column (g), Stamp the date (a) and time (b) columns.
/// </summary>
internal sealed class RecordReader
{
    private readonly Dictionary<Category3, string> fields = new Dictionary<Category3, string>();

    public RecordReader(string line, IndexTable columns, char separator)
    {
        var values = (line ?? string.Empty).Split(separator);
        foreach (Category3 category in Enum.GetValues(typeof(Category3)))
        {
            var index = columns.Get(category);
            if (index >= 0 && index < values.Length && values[index] != "-")
            {
                fields[category] = values[index];
            }
        }
    }

    public bool TryGetField(Category3 category, out string value) => fields.TryGetValue(category, out value);

    private string Get(Category3 category) => fields.TryGetValue(category, out var value) ? value : string.Empty;

    public IpAddressRange Address => ResolveAddress();

    public IpAddressRange ResolveAddress() => IpAddressRange.Parse(Get(Category3.g));

    /// <summary>
    /// The client address; strict takes only the client column, otherwise the forwarded-for column
    /// (k) is used when it holds an address; legacy logs keep the address in the server column (c).
    /// </summary>
    public IpAddressRange ResolveAddress(bool strict, bool legacy)
    {
        var address = IpAddressRange.Parse(Get(legacy ? Category3.c : Category3.g));
        if (!strict)
        {
            var forwarded = IpAddressRange.Parse(Get(Category3.k));
            if (forwarded.IsValid)
            {
                return forwarded;
            }
        }
        return address;
    }

    public DateTime Stamp => DateTime.TryParse(Get(Category3.a) + " " + Get(Category3.b), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time) ? time : DateTime.MinValue;

    public string Title => Get(Category3.c);

    public string ProviderName => Get(Category3.d);

    public string Description => Get(Category3.e);

    public string Location => Get(Category3.f);

    public string Summary => Get(Category3.h);

    public string Comment => Get(Category3.i);

    public string Level => Get(Category3.j);

    public string Owner => Get(Category3.m);

    /// <summary>
    /// The reply code the line logs (ItemOptions.Names lists the failed ones).
    /// </summary>
    public string Reference => Get(Category3.n);
}

/// <summary>
/// Service a mail log line belongs to.
/// </summary>
public enum ItemCategory
{
    Unknown = -1,
    Smtp,
    SmtpClient,
    Pop3,
    Imap
}

/// <summary>
/// Direction of a mail log line.
/// </summary>
public enum ItemState
{
    Unknown = -1,
    Value0 = 0,
    Value1 = 1,
    Received = Value0,
    Sent = Value1
}

/// <summary>
/// Names of the mail services in the log's first column.
/// </summary>
internal static class CategoryNames
{
    public static readonly DictionaryWithDefaults<ItemCategory, string> Map = new DictionaryWithDefaults<ItemCategory, string>(new Dictionary<ItemCategory, string>
    {
        { ItemCategory.Smtp, "SMTPD" },
        { ItemCategory.SmtpClient, "SMTPC" },
        { ItemCategory.Pop3, "POP3D" },
        { ItemCategory.Imap, "IMAPD" }
    }, ItemCategory.Unknown, string.Empty);
}

public enum ReasonCode
{
    a, b, c, d, e, f
}

public enum StatusCode2
{
    a, b, c, d, e, f, g, h
}

internal sealed partial class ConfigEntry
{
    public string DeviceName => Name;

    public string DeviceDescription => Value;

    public string axb
    {
        get { return Name; }
        set { Name = value; }
    }

    public string axc
    {
        get { return Value; }
        set { Value = value; }
    }
}
