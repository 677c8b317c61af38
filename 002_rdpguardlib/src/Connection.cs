/*
 * Sends the Request page set as a UTF-8 HTTP body to a URL held in a shared expiring cache, parses
 * the reply into Response and checks it against a cache session. Do opens a CacheSession and stops
 * with StoreException2 when the session is already ready; Exchange then copies the session
 * snapshot onto Request before Send builds the body. In Value1 mode the exchange gets 30-second
 * timeouts and logs how long each stage took. Failures other than StoreException2 are reported to
 * the URL cache before the base handler sees them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using rdpguard.lib;
using Encoding = System.Text.Encoding;

internal sealed partial class Connection: ServiceTask
{
    /// <summary>
    /// Static, so every Connection reads the same cached URL and reports its errors to the same
    /// cache.
    /// </summary>
    private static readonly ExpiringStringCache urlCache = new ExpiringStringCache( UrlBuilder.AppPaths.CustomRoot, 1);

    protected override String Description => StringTable.bj(5591);

    public PageSet Request = PageSet.Default;
    public PageSet Response = PageSet.Default;

    public Connection( PageSet request )
    {
        Request = request;

        MaxAttempts = 0;
    }


    protected override void OnError( Exception error )
    {
        // StoreException2 comes from Do when the session is already ready, so it is kept away from
        // both the URL cache and the base error handling.
        if( error is StoreException2 ) return;

        urlCache.HandleError( error );

        base.OnError( error );
    }

    protected override void Do()
    {
        var session = new CacheSession( false, false );

        if( session.IsReady )  throw new StoreException2();

        try
        {
            Exchange( session );
        }
        catch
        {
            // The session is refreshed only when the snapshot flag i is set, and the original
            // exception is then rethrown unchanged.
            if( session.Snapshot.i )  session.Refresh( false );

            throw;
        }

        if( !Response.et_ )
        {
            // The result of Matches is ignored here, and the response's own t text becomes the
            // exception message.
            session.Matches( Response );

            throw new InvalidDataException( Response.t );
        }

        // A successful response that does not match the session is still rejected.
        if( !session.Matches( Response ) )  throw new InvalidDataException( StringTable.bj(4945) );

        Logger.i( String.Format( StringTable.bj( 4969 ), Response.Entries.Count() ) );
    }

    private void Exchange( CacheSession session )
    {
        // These assignments must come before Send, because Send serialises Request through a() to
        // build the body.
        Request.bui = session.Snapshot;
        Request.r = session.Snapshot.b;
        Request.s = session.Snapshot.a;

        if( Request.Mode == Choice.Value1 )
        {
            var watch = Stopwatch.StartNew();

            // stage records which step was running, so the failure log can show whether the URL
            // lookup or the send failed.
            var stage = StringTable.bj(4220);

            try
            {
                var url = urlCache.CurrentValue;

                Logger.i( String.Format( StringTable.bj( 4248 ), watch.ElapsedMilliseconds ) );

                stage = StringTable.bj(4328);

                watch.Restart();

                Send( url );

                Logger.i( String.Format( StringTable.bj( 4358 ), watch.ElapsedMilliseconds ) );
            }
            catch( Exception ex )
            {
                var webError = ex as WebException;
                // Only a WebException with Timeout status gets the timeout reason, and every other
                // failure gets the general one.
                var reason = webError != null && ( webError.Status == WebExceptionStatus.Timeout ) ? StringTable.bj(4434) : StringTable.bj(4395);

                Logger.j( String.Format( StringTable.bj( 4420 ), stage, reason, watch.ElapsedMilliseconds ) );

                throw;
            }
        }
        else
        {
            // Outside Value1 mode there is no timing or logging, and errors propagate straight to
            // Do.
            Send( urlCache.CurrentValue );
        }
    }

    private void Send( String url )
    {
        var webRequest = ( HttpWebRequest ) WebRequest.Create(url);

        webRequest.AutomaticDecompression = DecompressionMethods.GZip;

        webRequest.Method = StringTable.bj(63645);

        if( Request.Mode == Choice.Value1 )
        {
            // These 30-second limits apply only in Value1 mode, and other modes keep the
            // HttpWebRequest defaults.
            webRequest.Timeout = 30000;
            webRequest.ReadWriteTimeout = 30000;
        }

        webRequest.Proxy = ProxyFactory.GetDefaultProxy();

        var body = Encoding.UTF8.GetBytes( Request.a() );

        // ContentLength has to be set before GetRequestStream is called.
        webRequest.ContentLength = body.Length;

        using( var stream = webRequest.GetRequestStream() ) stream.Write( body, 0, body.Length );

        // Response is replaced only if loading succeeds, so after an exception it keeps its
        // earlier value.
        using( var webResponse = webRequest.GetResponse() ) Response = PageSet.Load3( webResponse.GetResponseStream() );
    }
}
