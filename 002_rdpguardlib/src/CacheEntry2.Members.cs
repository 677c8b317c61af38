using System;

/// <summary>
/// The names RuleCache uses for a rule's fields: e Enabled, f Mode, h Copies (hits to block in mode
/// 0), i TimeoutMinutes (window of mode 0), j LifetimeHours (block time), l Legacy (user names
/// compared without case), m Strict (mode 2 source), n Rounds (addresses or hits to block in modes
/// 2/3), o Limit (window of modes 2/3), p KeySize (subnet prefix of mode 2), ark KeyId.
/// The jail file fields of CacheManifest are kept as they are read.
/// </summary>
partial class CacheEntry2
{
    public bool e => Enabled;

    public int f => Mode;

    public int h => Copies;

    public int i => TimeoutMinutes;

    public int j => LifetimeHours;

    public bool l => Legacy;

    public int m => Strict;

    public int n => Rounds;

    public int o => Limit;

    public int p => KeySize;

    public string ark => KeyId;

    public bool a(Alert alert) => Matches(alert);

    public CacheEntry2 b() => Clone();

    public string JailName { get { return Name; } set { Name = value; } }

    public string[] Whitelist { get { return Tags; } set { Tags = value; } }

    public string Source = string.Empty;

    public int Port;

    public int HeuristicWindow;

    public int TotalFailedAttempts;

    public int Threshold;

    public bool AutoBanLogin = true;

    public int BanTimeMinutes;

    public int AttemptsGap = 10;

    public int AddrJailHours = 10;

    public int PortJailHours = 24;
}

partial class CacheEntry2
{
    public bool IsActive => Enabled;

    public int Code => Kind;

    public int Minutes => LifetimeHours * 60;

    public string[] k => Tags;
}
