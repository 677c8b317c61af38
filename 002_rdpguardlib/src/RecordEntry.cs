/*
 * Splits one text line into a name, an IpAddressRange and the remaining argument text. Lines
 * starting with a fixed table prefix are split into columns; all other lines go through a regex
 * from the string table. Callers then probe Arguments with TryGetArgument, which checks an
 * upper-cased prefix and takes the second word. They can also use TryFindMatch, which tries two
 * table patterns in order.
 */
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class RecordEntry
{
    /// <summary>
    /// The defaults are empty values, so a line that fails to parse still yields an entry with
    /// safe-to-read fields.
    /// </summary>
    public string Name = string.Empty;
    public IpAddressRange Address = IpAddressRange.Empty;
    public string Arguments = string.Empty;

    public static RecordEntry Parse( string line )
    {
        if( !line.StartsWith( StringTable.bj( 5048 ) ) )
        {
            return ParseMatch( line );
        }

        return ParseColumns( line );
    }

    private static RecordEntry ParseColumns( string line )
    {
        // After the replacements, the words are read by position: column 0 is the name, column 5
        // is the address, and columns 6 and later are rejoined as the arguments.
        string[] parts = StringExtensions.SplitWords( line.Replace( StringTable.bj( 4535 ), StringTable.bj( 7859 ) )
                                                          .Replace( StringTable.bj( 7878 ), null )
                                                          .Replace( StringTable.bj( 7872 ), null )
                                                          .Replace( StringTable.bj( 7946 ), StringTable.bj( 7991 ) )
                                                          .Replace( StringTable.bj( 7983 ), StringTable.bj( 7991 ) )
                                                          .Replace( StringTable.bj( 8020 ), null ) );
        // At least seven columns are required. Fewer produce an empty entry rather than an
        // exception.
        if( parts.Length <= 6 )
        {
            return new RecordEntry();
        }

        return new RecordEntry
        {
            Name = parts[0],
            Address = IpAddressRange.Parse( parts[5] ),
            Arguments = string.Join( StringTable.bj( 7991 ), parts.Skip( 6 ) )
        };
    }

    private static RecordEntry ParseMatch( string line )
    {
        RecordEntry entry = new RecordEntry();
        Match match = Pattern.Match( line );

        if( match.Success )
        {
            entry.Name = match.Groups[1].Value;

            // Groups.Count reflects how many groups the pattern defines, not whether group 2 took
            // part in this match.
            if( match.Groups.Count > 2 )
            {
                entry.Address = IpAddressRange.Parse( match.Groups[2].Value );
            }

            entry.Arguments = match.Groups[3].Value;
        }

        return entry;
    }

    public bool TryGetArgument( out string argument )
    {
        argument = string.Empty;

        // The prefix test is case-insensitive because Arguments is upper-cased first. The method
        // returns true even when there is no second word, and argument is then left empty.
        if( !this.Arguments.ToUpperInvariant().StartsWith( StringTable.bj( 8022 ) ) )
        {
            return false;
        }

        string[] parts = StringExtensions.SplitWords( this.Arguments );
        if( parts.Length > 1 )
        {
            argument = parts[1];
        }

        return true;
    }

    public bool TryFindMatch( out string value )
    {
        value = string.Empty;

        string[] patterns = new string[] { StringTable.bj( 8019 ), StringTable.bj( 8080 ) };

        for( int i = 0; i < patterns.Length; i++ )
        {
            string pattern = patterns[i];
            Match match = Regex.Match( this.Arguments, pattern );

            if( match.Success )
            {
                // The first pattern that matches wins. The method returns true even when group 1
                // is absent or empty, in which case value stays empty.
                if( match.Groups.Count > 1 && !string.IsNullOrEmpty( match.Groups[1].Value ) )
                {
                    value = match.Groups[1].Value;
                }

                return true;
            }
        }

        return false;
    }

    private static readonly Regex Pattern = new Regex( StringTable.bj( 7201 ), RegexOptions.Compiled );
}
