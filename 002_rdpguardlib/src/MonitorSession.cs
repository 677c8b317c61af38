/*
 * Worker that builds one ConfigReader per configured host and, once per second, loads a batch of
 * records from each reader in turn. Every record gets two independent checks. A record whose Title
 * equals a fixed table string is reported through ReportEvent. A record whose Reference is in
 * ItemOptions.Names becomes an Alert for OnFailedLoginAttempt. An exception for one record is
 * logged and the rest of the batch continues. Exceptions from LoadItems are not caught here, and
 * the loop has no exit.
 */
using System;
using System.Linq;

internal sealed class MonitorSession : WorkerBase
{
    private readonly ConfigReader[] readers;

    protected override string DisplayName
    {
        get { return StringTable.bj( 12168 ); }
    }

    protected override string Description
    {
        get { return string.Concat( this.DisplayName, StringTable.bj( 12221 ), string.Join( StringTable.bj( 12192 ), this.Settings.Hosts ), StringTable.bj( 12195 ) ); }
    }

    internal MonitorSession( SettingsBase settings ) : base( settings )
    {
        // The readers are built once from the hosts present at construction. Description, by
        // contrast, reads Settings.Hosts on each call.
        this.readers = settings.Hosts.Select( host => new ConfigReader( host ) ).ToArray();
    }

    protected override void Run()
    {
        while( true )
        {
            System.Threading.Thread.Sleep( 1000 );

            foreach( ConfigReader reader in this.readers )
            {
                RecordReader[] records = reader.LoadItems();

                foreach( RecordReader record in records )
                {
                    try
                    {
                        if( this.IsEventRecord( record ) )
                        {
                            this.HandleEventRecord( record );
                        }

                        // This is not an else, so one record can both be reported as an event and
                        // raise an alert.
                        if( this.TryCreateAlert( record, out Alert alert ) )
                        {
                            this.OnFailedLoginAttempt( this.KnownIps, alert );
                        }
                    }
                    catch( Exception x )
                    {
                        Logger.Error( string.Format( StringTable.bj( 12205 ), this.DisplayName, x, record ) );
                    }
                }
            }
        }
    }

    private bool IsEventRecord( RecordReader record )
    {
        return StringTable.bj( 12254 ) == record.Title;
    }

    private void HandleEventRecord( RecordReader record )
    {
        this.ReportEvent( record.Comment, record.Summary );
    }

    private bool TryCreateAlert( RecordReader record, out Alert alert )
    {
        alert = null;

        if( !ItemOptions.Names.Contains( record.Reference ) )
        {
            return false;
        }

        // The username comes from Summary when it is non-empty. Otherwise it is resolved from
        // Comment.
        alert = new Alert
        {
            Address = record.Address,
            UserName = string.IsNullOrEmpty( record.Summary ) ? this.ResolveUserName( record.Comment ) : record.Summary
        };
        return true;
    }
}
