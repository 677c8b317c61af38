/*
 * Classifies an event record by running two case-insensitive regular expressions over one named
 * data field. It records which patterns matched, along with the captured user and address. Only
 * that field is examined, so a record without it keeps both flags false and sets no user or
 * address.
 */
using System.Diagnostics.Eventing.Reader;
using System.Text.RegularExpressions;

internal sealed class RecordClassifier : EventRecordInfo
{
    #region Static

    private static readonly Regex PrimaryPattern = new Regex(StringTable.bj(5583), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex SecondaryPattern = new Regex(StringTable.bj(4709), RegexOptions.IgnoreCase | RegexOptions.Compiled);

    #endregion
    #region Constructor

    public RecordClassifier(EventRecord record)
        : base(record)
    {
        if (Fields.ContainsKey(StringTable.bj(11204)))
        {
            string message = Fields[StringTable.bj(11204)];

            // The patterns are tried in order. If both match, the secondary capture wins, because
            // it overwrites the Provider and Level set here.
            if (TryMatch(message, PrimaryPattern, out string failedUser, out IpAddressRange failedIpAddress))
            {
                HasPrimary = true;
                Provider = failedUser;
                Level = failedIpAddress;
            }

            if (TryMatch(message, SecondaryPattern, out string preAuthFailedUser, out IpAddressRange preAuthFailedIpAddress))
            {
                Channel = true;
                Provider = preAuthFailedUser;
                Level = preAuthFailedIpAddress;
            }
        }
    }

    #endregion
    #region Props

    private bool hasPrimary;
    public bool HasPrimary { get => hasPrimary; private set => hasPrimary = value; }
    private bool channel;
    public bool Channel { get => channel; private set => channel = value; }

    #endregion
    #region Methods

    private static bool TryMatch(string text, Regex pattern, out string user, out IpAddressRange address)
    {
        Match match = pattern.Match(text);

        // A successful match with fewer than two capture groups still returns true, but with an
        // empty user and IpAddressRange.Empty. A flag can therefore be set while no address was
        // captured.
        if (match.Success && (match.Groups.Count > 2))
        {
            user = match.Groups[1].Value;
            address = IpAddressRange.Parse(match.Groups[2].Value);
        }
        else
        {
            user = string.Empty;
            address = IpAddressRange.Empty;
        }

        // The result reflects only whether the pattern matched, not whether group 2 parsed into a
        // usable address.
        return match.Success;
    }

    #endregion
}
