/*
 * Parses one whitespace-separated log line into a LoginRecord. The first token is read as a
 * URL-like value and must yield a valid IpAddressRange. Username, domain, address:port and a
 * trailer follow. The trailer is either "---" or a date, a middle token and an optional last word.
 * The middle token is split at '?' into the time and duration fields, or into path and query when
 * it is an http/https URL. Backslash escapes (runs of \xHH bytes decoded as UTF-8, plus \\ and \")
 * are unpacked in every field except port.
 */
using System;
using System.Collections.Generic;

internal sealed class LoginRecord : IRecord
{
    public IReadOnlyDictionary<string, string> Fields { get; private set; }

    private readonly IpAddressRange address = IpAddressRange.Empty;

    private LoginRecord( IpAddressRange address, string date, string time, string dur, string username, string domain, string ip, string port )
    {
        // The address taken from the first token is kept apart from Fields. The "address" field
        // only holds the raw text of the address:port column.
        this.address = address;

        // Keys are case-insensitive, so lookups in ToString match whatever casing the table
        // strings use.
        Fields = new Dictionary<string, string>( StringComparer.InvariantCultureIgnoreCase )
        {
            { "date", date },
            { "time", time },
            { "duration", dur },
            { "username", username },
            { "domain", domain },
            { "address", ip },
            { "port", port }
        };
    }

    public static bool TryParse( string text, out LoginRecord item )
    {
        item = null;

        if( String.IsNullOrWhiteSpace( text ) )
        {
            return false;
        }

        var match = Parser.Match( text );

        if( !match.Success )
        {
            return false;
        }

        IpAddressRange address = IpAddressRange.ParseFromUrl( match.Groups["qualification"].Value );
        if( !address.IsValid )
        {
            return false;
        }

        if( !TryParseTrailer( match.Groups["trailer"].Value, out string date, out string time, out string dur ) )
        {
            return false;
        }

        // Port is stored raw. The other text columns go through Parse, which turns an empty value
        // or the literal "NULL" into an empty string.
        item = new LoginRecord( address, date, time, dur, Parse( match.Groups["username"].Value ), Parse( match.Groups["domain"].Value ),
            Parse( match.Groups["address"].Value ), match.Groups["port"].Value );

        return true;
    }

    private static bool TryParseTrailer( string trailer, out string date, out string time, out string dur )
    {
        date = time = dur = String.Empty;

        // A "---" trailer is accepted with date, time and duration all left empty.
        if( "---" == trailer )
        {
            return true;
        }

        var s = trailer.IndexOf( ' ' );
        // Rejects a trailer that has no space or that starts with one. Both leave no date word in
        // front of the time token.
        if( 0 >= s )
        {
            return false;
        }

        date = Unpack( trailer.Substring( 0, s ) );

        // Skips a run of spaces, so "d   t" still reaches "t".
        for( s = s + 1; s < trailer.Length && ' ' == trailer[s]; ++s ) { }

        if( trailer.Length <= s )
        {
            return false;
        }

        // If another space follows the token, the last word is dropped. Trace for "d  t x": s
        // moves from 1 to 3, n is 4, token is "t". For "d t": n is 1, which is not past s = 2, so
        // n becomes the length and token is "t".
        var n = trailer.LastIndexOf( ' ' );
        if( n <= s )
        {
            n = trailer.Length;
        }

        var token = trailer.Substring( s, ( n - s ) );
        if( String.IsNullOrEmpty( token ) )
        {
            return false;
        }

        FixLength( Unpack( token ), out time, out dur );
        return true;
    }

    private static void FixLength( string input, out string time, out string dur )
    {
        time = input;
        dur = String.Empty;

        // For an absolute http/https URL, time gets the path and duration gets the query without
        // its '?'. Otherwise the input is split at its first '?', for example "a?b" gives "a" and
        // "b". With no '?', time keeps the whole input.
        if( Uri.TryCreate( input, UriKind.Absolute, out var parsed ) &&
            ( ( Uri.UriSchemeHttp == parsed.Scheme ) || ( Uri.UriSchemeHttps == parsed.Scheme ) ) )
        {
            time = parsed.AbsolutePath;
            dur = parsed.Query.TrimStart( '?' );
            return;
        }

        var i = input.IndexOf( '?' );
        if( i < 0 )
        {
            return;
        }

        time = input.Substring( 0, i );
        dur = input.Substring( i + 1 );
    }

    private static string Parse( string input )
    {
        if( !String.IsNullOrEmpty( input ) )
        {
            if( "NULL" != input )
            {
                return Unpack( input );
            }
        }

        return String.Empty;
    }

    private static string Unpack( string input )
    {
        // Fast path: text without a backslash is returned untouched.
        if( !input.Contains( "\\" ) ) return input;
        var output = new System.Text.StringBuilder( input.Length );

        for( int i = 0; i < input.Length; ++i )
        {
            if( !TryParseByte( input, i, out var c ) )
            {
                // A backslash followed by a backslash or a quote is dropped and the next character
                // is kept. Any other backslash is copied as is.
                if( '\\' == input[i] && i + 1 < input.Length && ( '\\' == input[i + 1] || '"' == input[i + 1] ) )
                {
                    i = i + 1;
                }

                output.Append( input[i] );
                continue;
            }

            // Consecutive \xHH groups are gathered first, so a multi-byte UTF-8 sequence decodes
            // as one character. For example "\xC3\xA9" gives bytes C3 A9 and becomes "é". The i -=
            // 1 undoes the loop's own increment after i has already moved past the run.
            var bytes = new System.Collections.Generic.List<byte>();

            do
            {
                bytes.Add( c );
                i = i + 4;
            }
            while( TryParseByte( input, i, out c ) );

            output.Append( System.Text.Encoding.UTF8.GetString( bytes.ToArray() ) );
            i -= 1;
        }

        return output.ToString();
    }

    private static bool TryParseByte( string input, int position, out byte c )
    {
        c = 0;

        // A full escape needs four characters starting at position, so a truncated "\x4" at the
        // end stays literal.
        if( position + 3 >= input.Length )
            return false;

        if( '\\' != input[position] )
            return false;

        if( 'x' != input[position + 1] )
            return false;

        if( !Uri.IsHexDigit( input[position + 2] ) )
            return false;

        if( !Uri.IsHexDigit( input[position + 3] ) )
            return false;

        c = (byte)( ( Uri.FromHex( input[position + 2] ) << 4 ) | Uri.FromHex( input[position + 3] ) );
        return true;
    }

    /// <summary>
    /// Both flags are ignored. The address parsed from the first token is returned unchanged.
    /// </summary>
    public IpAddressRange GetAddress( bool isExtendedIpV6Supported, bool includePort )
    {
        return address;
    }

    public override string ToString()
    {
        return StringTable.bj( 11668 ) + this.Fields[StringTable.bj( 11652 )] + StringTable.bj( 11651 ) + this.Fields[StringTable.bj( 11742 )] +
               StringTable.bj( 11738 ) + this.Fields[StringTable.bj( 11715 )] + StringTable.bj( 11721 ) +
               string.Format( StringTable.bj( 11723 ), this.Fields[StringTable.bj( 10775 )], address, this.Fields[StringTable.bj( 10776 )] );
    }

    /// <summary>
    /// The greedy address group backtracks to the last colon that has text after it, so "::1:3389"
    /// yields address "::1" and port "3389".
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Parser = new System.Text.RegularExpressions.Regex(
                    @"^\s*(?<qualification>[^\s]+)\s+(?<username>[^\s]+)\s+(?<domain>[^\s]+)\s+(?<address>[^\s]+):(?<port>[^\s]+)\s+(?<trailer>.*)$"
                                                                                                                        , System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                                                                          System.Text.RegularExpressions.RegexOptions.CultureInvariant );
}
