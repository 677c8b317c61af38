/*
 * Background worker for a log-based plugin that watches the plugin's directory for files matching
 * its file mask. Once per second it passes each string from FileLineCache.GetLines to the plugin's
 * IsFailedLoginAttempt. Strings the plugin flags become Alerts, which go to the base class's
 * OnFailedLoginAttempt together with KnownIps. An exception while fetching lines is reported and
 * ends Run. An exception for a single string is only logged, and polling continues.
 */
using rdpguard_plugin_api;

internal sealed class FileLogMonitor : WorkerBase
{
    private readonly FileLineCache fileWatcher;
    private readonly IExternalLogBasedEngine plugin;
    private readonly string taskName;

    protected override string DisplayName
    {
        get { return this.taskName; }
    }

    protected override string Description
    {
        get { return string.Concat( this.DisplayName, StringTable.bj( 12251 ), this.fileWatcher.RootPath, StringTable.bj( 12238 ) ); }
    }

    internal FileLogMonitor( IExternalLogBasedEngine plugin ) : base( null )
    {
        this.taskName = $"LogBasedGenericEngine.{plugin.Name}";
        this.plugin = plugin;
        this.fileWatcher = new FileLineCache( plugin.Directory ) { IncludePatterns = new string[] { plugin.FileMask } };
    }

    protected override void Run()
    {
        try
        {
            while( true )
            {
                System.Threading.Thread.Sleep( 1000 );
                // The sleep comes before each read, so the first poll happens one second after Run
                // starts.
                EnumerableExtensions.ForEach( this.fileWatcher.GetLines(), this.HandleIp );
            }
        }
        catch( System.Exception x )
        {
            Diagnostics2.Instance.Report( x, null );
        }
    }

    private void ProcessFile( string path )
    {
        try
        {
            if( this.plugin.IsFailedLoginAttempt( path, out string ipAddress, out string username ) )
            {
                // A null username from the plugin becomes Alert.NoUser. Any exception from
                // IpAddressRange.Parse falls into the catch below, so one bad address is logged
                // instead of ending the polling loop.
                Alert attempt = new Alert
                {
                    Address = IpAddressRange.Parse( ipAddress ),
                    UserName = username ?? Alert.NoUser,
                    Protocol = this.plugin.Protocol
                };
                this.OnFailedLoginAttempt( this.KnownIps, attempt );
            }
        }
        catch( System.Exception x )
        {
            Logger.Error( string.Format( StringTable.bj( 12257 ), this.DisplayName, x, path ) );
        }
    }

    private void HandleIp( string path )
    {
        this.ProcessFile( path );
    }
}
