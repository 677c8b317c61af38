using System;

/// <summary>
/// The names the monitors, caches and stores use for the alert's fields: the address is Kind (ala,
/// Address, Range), the time is Created (h, Time), the protocol/source label is Label (i, Protocol),
/// the user name is Account (j, UserName), the details text is Realm (ald, Details) and the kind of
/// block is Mode (g).
/// </summary>
public partial class Alert
{
    public static readonly string Unknown = string.Empty;

    public static readonly string NoUser = string.Empty;

    public IpAddressRange ala { get { return Kind; } set { Kind = value; } }

    public IpAddressRange Address { get { return Kind; } set { Kind = value; } }

    public IpAddressRange Range { get { return Kind; } set { Kind = value; } }

    public DateTime h { get { return Created; } set { Created = value; } }

    public DateTime Time { get { return Created; } set { Created = value; } }

    public string i { get { return Label; } set { Label = value; } }

    public string Protocol { get { return Label; } set { Label = value; } }

    public string j { get { return Account; } set { Account = value; } }

    public string UserName { get { return Account; } set { Account = value; } }

    public string ald { get { return Realm; } set { Realm = value; } }

    public string Details { get { return Realm; } set { Realm = value; } }

    public LabelKind g { get { return Mode; } set { Mode = value; } }

    /// <summary>
    /// The alert names a usable address.
    /// </summary>
    public bool IsValid => Kind != null && Kind.IsValid;

    public bool k => IsValid;

    /// <summary>
    /// The alert names a user.
    /// </summary>
    public bool l => !string.IsNullOrEmpty(Account);

    /// <summary>
    /// Alerts from monitors (kind a) are the ones notifications are sent for.
    /// </summary>
    public bool IsEnabled => Mode == LabelKind.a;
}

/// <summary>
/// Kind of a block: a = from alerts (default), c = from a list rule (GeoIP), d = all kinds (used to
/// lift every block), Released = from the manual blacklist.
/// </summary>
public enum LabelKind
{
    a = 0,
    b = 1,
    c = 2,
    d = 3,
    e = 4,
    f = 5,
    Released = 6
}

internal static class IpAddressRangeText
{
    public static string Format(this IpAddressRange range) => range?.ToString() ?? string.Empty;

    public static string h(this IpAddressRange range) => range?.ToString() ?? string.Empty;
}
