/*
 * Extracts an address, and for one event ID also a user name, from an event record's data fields,
 * choosing what to read by event ID. IDs 17832 and 17836 read only one address field, and 18456
 * reads a user and an address from other keys. Any other ID throws NotSupportedException, so
 * callers must pass only these three IDs, which match FilterSettings.DefaultIds.
 */
using System;
using System.Diagnostics.Eventing.Reader;

internal sealed class RecordParser : EventRecordInfo
{
    #region Constructor

    public RecordParser(EventRecord record)
        : base(record)
    {
        switch (EventId)
        {
            case 17832: ParseAddress(); break;
            case 17836: ParseAddress(); break;
            case 18456: ParseUserAndAddress(); break;
            default: throw new NotSupportedException(StringTable.bj(5830));
        }
    }

    #endregion
    #region Private methods

    private void ParseUserAndAddress()
    {
        // A missing key raises no error; Provider and Level are simply left unchanged.
        if (Fields.TryGetValue(StringTable.bj(5883), out string user))
        {
            Provider = user;
        }

        if (TryGetAddress(out IpAddressRange ipReal, Fields, StringTable.bj(5890)))
        {
            Level = ipReal;
        }
    }

    private void ParseAddress()
    {
        if (TryGetAddress(out IpAddressRange ipLSRV, Fields, StringTable.bj(5900)))
        {
            Level = ipLSRV;
        }
    }

    private static bool TryGetAddress(out IpAddressRange address, System.Collections.Generic.Dictionary<string, string> data, string key)
    {
        address = IpAddressRange.Empty;

        if (data.TryGetValue(key, out string value))
        {
            // Only the first capture group of AddressPattern is parsed. A non-matching value
            // leaves address as Empty, so the result then depends on Empty's IsValid flag.
            System.Text.RegularExpressions.Match match = AddressPattern.Match(value);

            if (match.Success && (match.Groups.Count > 1))
            {
                address = IpAddressRange.Parse(match.Groups[1].Value);
            }
        }

        // Success is read from the parsed range's IsValid flag, not from whether the regex
        // matched.
        return address.IsValid;
    }

    #endregion
    #region Fields

    private static readonly System.Text.RegularExpressions.Regex AddressPattern = new System.Text.RegularExpressions.Regex(StringTable.bj(5938), System.Text.RegularExpressions.RegexOptions.Compiled);

    #endregion
}
