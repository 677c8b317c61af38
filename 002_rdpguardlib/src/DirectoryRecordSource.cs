/*
 * Turns the lines collected by the FileLineCache base into LoginRecord objects and drops every
 * line that LoginRecord.TryParse rejects. A file is included only if its tail holds at least one
 * line that parses.
 */
using System.Collections.Generic;

internal sealed class DirectoryRecordSource : FileLineCache, IRecordSource
{
    public DirectoryRecordSource( string path ) : base( path ) 
    {
        this.IncludePatterns = new string[] { StringTable.bj( 11278 ), StringTable.bj( 4483 ) };
    }

    public IRecord[] GetRecords()
    {
        List<IRecord> result = new List<IRecord>();

        foreach( string line in this.GetLines() )
        {
            if( LoginRecord.TryParse( line, out LoginRecord item ) )
            {
                result.Add( item );
            }
        }

        return result.ToArray();
    }

    protected override bool IsIncluded( TailReader reader )
    {
        string[] lines = reader.ReadAllLines();
        int checkedCount = 0;
        int i = lines.Length - 1;

        // Scans at most the last 20 lines, newest first, and stops at the first line that parses.
        // An empty file is never included.
        while( i >= 0 && checkedCount++ < 20 )
        {
            if( LoginRecord.TryParse( lines[i], out LoginRecord _ ) )
            {
                return true;
            }

            i--;
        }

        return false;
    }
}
