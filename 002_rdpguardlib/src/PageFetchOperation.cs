/*
 * Sends a serialized PagesPage by POST to a URL taken from a shared ExpiringStringCache, and
 * parses the reply into Response. Do refuses to run while the CacheSession is ready, fills the
 * request from the session snapshot, and then checks that the reply succeeded and matches the
 * session. OnError gives failures to the cache, so a 404 or 410 forces the URL to be fetched
 * again, except when the error is StoreException2.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

internal sealed class PageFetchOperation : ServiceTask
{
    /// <summary>
    /// Static, so every fetch shares one cached URL, stored in settings slot 2 under the home URL
    /// key.
    /// </summary>
    private static readonly ExpiringStringCache cache = new ExpiringStringCache(UrlBuilder.Branding.HomeUrl, 2);

    public PagesPage Request = PagesPage.Default;
    public PagesPage Response = PagesPage.Default;

    public PageFetchOperation(PagesPage request)
    {
        this.Request = request;
        this.MaxAttempts = 0;
    }

    protected override string Description => "Page fetch";

    public static string CachedUrl => cache.Value;

    protected override void OnError(Exception error)
    {
        // This is the exception Do throws when the session is ready; it skips both the cache and
        // the base error handling.
        if (error is StoreException2)
            return;
        cache.HandleError(error);
        base.OnError(error);
    }

    protected override void Do()
    {
        CacheSession session = new CacheSession(false, false);
        if (session.IsReady)
            throw new StoreException2();

        try
        {
            Fetch(session);
        }
        catch
        {
            // After a failed fetch the session is refreshed if its snapshot flag i is set, and the
            // original exception is then rethrown unchanged.
            if (session.Snapshot.i)
                session.Refresh(false);
            throw;
        }

        // For an unsuccessful reply, Matches is still called on the session before the reply's t
        // text is thrown as the error.
        if (!((BaseDocument)this.Response).et_)
        {
            session.Matches(this.Response);
            throw new InvalidDataException(this.Response.t);
        }

        if (!session.Matches(this.Response))
            throw new InvalidDataException("The received pages do not match.");
    }

    private void Fetch(CacheSession session)
    {
        this.Request.bui = session.Snapshot;
        this.Request.s = session.Snapshot.a;
        this.Request.r = session.Snapshot.b;

        // Reading CurrentValue may fetch the URL again, and throws if no URL has ever been
        // obtained.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(cache.CurrentValue);
        request.Method = "POST";
        request.AutomaticDecompression = DecompressionMethods.GZip;
        request.Proxy = ProxyFactory.GetDefaultProxy();

        byte[] body = Encoding.UTF8.GetBytes(this.Request.a());
        // The length is the UTF-8 byte count, which can be larger than the string's character
        // count.
        request.ContentLength = body.Length;

        using (Stream stream = request.GetRequestStream())
        {
            stream.Write(body, 0, body.Length);
        }

        using (WebResponse response = request.GetResponse())
        {
            this.Response = PagesPage.Load2(response.GetResponseStream());
        }
    }
}
