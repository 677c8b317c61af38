/*
 * Holds the settings of one blocking rule, with defaults set by field initializers and a ceiling
 * on minute spans computed once for the class. Validate checks the fields in a fixed order and
 * returns the first failing message, or null when every check passes. Which checks run depends on
 * Type, so fields unrelated to the chosen type are never checked. Clone builds an independent
 * copy. MatchesProtocol tests a session against the rule, where Any2 matches any session.
 */
namespace Configuration
{
  using System;
  using System.Linq;

  /// <summary>
  /// A set of parameters to block IP addresses with.
  /// </summary>
  internal sealed class BlockRule
  {
    /// <summary>
    /// Possible values for the subnet prefix length.
    /// </summary>
    public static readonly int[] AllowedPrefixLengths = { 16, 20, 24, 28 };

    /// <summary>
    /// Each new instance draws a fresh id, which Clone then replaces with the source's Name.
    /// </summary>
    public string Name = IdGenerator.Ids.NewShortId();
    public string Label = String.Empty;

    public bool Enabled = true;
    public Protocol Protocol = Protocol.Any2;

    public SearchField Type;
    public string[] Usernames = Array.Empty<string>();

    public bool Notify = true;
    public int BlockMinutes = 10;
    public int Threshold = 10;
    public int DurationHours;

    public int MaxConnections;
    public int WindowMinutes;
    public int SubnetMode;

    /// <summary>
    /// Upper limit for time spans in minutes.
    /// </summary>
    public static readonly int MaxWindowMinutes;

    /// <summary>
    /// Subnet prefix length for this rule.
    /// </summary>
    public int PrefixLength = 24;

    static BlockRule()
    {
      // 999 hours times 60 gives 59940 minutes, the upper bound used by the minute checks in
      // Validate.
      MaxWindowMinutes = (int)TimeSpan.FromHours(999).TotalMinutes;
    }


    public bool MatchesProtocol(SessionProfile source)
    {
      // Any2 short-circuits, so the session's protocol is only looked up in
      // ProbeProtocolNames.Instance when the rule names a specific protocol.
      return Protocol == Protocol.Any2 || Protocol == ProbeProtocolNames.Instance[source.Protocol];
    }

    public BlockRule Clone()
    {
      // Usernames is copied with ToArray, so editing one rule's array does not change the other; a
      // null array stays null.
      var result = new BlockRule
      {
        Name = Name,
        Label = Label,

        Enabled = Enabled,

        Type = Type,
        Protocol = Protocol,
        MaxConnections = MaxConnections,
        WindowMinutes = WindowMinutes,
        DurationHours = DurationHours,
        Usernames = Usernames?.ToArray(),

        Notify = Notify,
        SubnetMode = SubnetMode,
        Threshold = Threshold,
        BlockMinutes = BlockMinutes,
        PrefixLength = PrefixLength,
      };

      return result;
    }

    public string Validate()
    {
      if (!IdGenerator.Ids.IsValidId(Name))
      {
        return "Please ensure names are unique and contain only a-z, 0-9, -, and _ characters.";
      }
      if (string.IsNullOrWhiteSpace(Label) || Label.Length > 100)
      {
        return "Please specify short descriptive comments (1-100 characters).";
      }

      if (SearchField.Protocol != Type && SearchField.Username != Type && SearchField.IPAddress != Type && SearchField.CountryCode != Type)
      {
        return "Please specify a type (Enhanced IP, Username, IP Range, or Failed Login Attempt).";
      }
      // A specific protocol must be a key of ProbeProtocolNames.Instance, and a Protocol-type rule
      // may not use Any2.
      if ((Protocol.Any2 != Protocol && !ProbeProtocolNames.Instance.Keys.Contains(Protocol))
        || (SearchField.Protocol == Type && Protocol.Any2 == Protocol))
      {
        return "Please specify a protocol (Remote Desktop, Telnet, SSH, MS SQL, or MySQL).";
      }

      // DurationHours is checked for every type, before any type-specific checks.
      if (DurationHours < 1 || DurationHours > 8760) return "Max must be between 1 and 8760 hours.";
      // For Protocol rules, MaxConnections must be 1 to 100 and WindowMinutes 1 to
      // MaxWindowMinutes.
      if (SearchField.Protocol == Type)
      {
        if (MaxConnections < 1 || MaxConnections > 100) return StringDecoder.dna(5889);
        if (WindowMinutes < 1 || WindowMinutes > MaxWindowMinutes) return "Block timespan in minutes must be between 1 and " + MaxWindowMinutes + ".";
      }
      if (SearchField.Username == Type)
      {
        if (null == Usernames || 0 == Usernames.Length || Usernames.Length > 1000 || Usernames.Any(u => System.String.IsNullOrWhiteSpace(u) || u.Length > 256))
        {
          return "Please specify at least one, and no more than a thousand, Usernames, and make sure they are all <256 characters.";
        }
      }
      if (SearchField.IPAddress == Type)
      {
        if (0 != SubnetMode && 1 != SubnetMode)
        {
          return "IP Range counter must be set to either one or zero.";
        }
        if (!AllowedPrefixLengths.Contains(PrefixLength))
        {
          return "Please specify a valid IP Range mask (16, 20, 24, or 28).";
        }
        // The upper bound is the address count of the prefix: 24 gives 1 << 8 = 256, 16 gives
        // 65536. The prefix was already limited to the allowed lengths, so the shift stays in
        // range.
        if (Threshold < 2 || Threshold > 1 << (32 - PrefixLength))
        {
          return "IP Range counter needs to be between 2 and the number of IP Addresses in your subnet.";
        }
      }
      if (SearchField.CountryCode == Type)
      {
        if (Threshold < 2 || Threshold > 1000)
        {
          return "Failed Login Attempt counter needs to be between 2 and 1000.";
        }
      }
      // BlockMinutes is only checked for IP Range and Failed Login Attempt rules.
      if (SearchField.IPAddress == Type || SearchField.CountryCode == Type)
      {
        if (BlockMinutes < 1 || BlockMinutes > MaxWindowMinutes)
        {
          return "Time span in minutes must be between 1 and " + MaxWindowMinutes + ".";
        }
      }

      // Null means the rule passed every check.
      return null;
    }
  }
}
