/*
 * Resolves a GeoIP database by version, caching the result per version and merging concurrent
 * requests. ResolveVersion parses the version text and routes to one of two static instances that
 * share the SendRequest transport. Fetch answers from the cache, queues the caller behind a
 * request already in flight, or starts a new request. ProcessRpl then turns the reply into a
 * result string, stores it with an expiry and hands it to every queued callback outside the lock.
 * Errors reach callers as strings built by GetError rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rdpguard.lib;
using rdpguard_svc.Properties;

internal sealed class LocaleResolver
{
    private static readonly LocaleResolver GeoIpDbLiteUpdate
        = new LocaleResolver(GeoIPDBVersion.Lite, SendRequest);

    private static readonly LocaleResolver GeoIpDbMaxUpdate
        = new LocaleResolver(GeoIPDBVersion.Max, SendRequest);

    private readonly GeoIPDBVersion _geoIpDb;
    private readonly Action<PageSet, Action<PageSet>> _firehoseProxy;
    private readonly Func<DateTime> _getCurrentTime;
    /// <summary>
    /// Non-null exactly while a request is in flight; it holds every caller waiting for that reply.
    /// </summary>
    private List<Action<string>> _callbacks;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first Fetch on each instance always sends a request.
    /// </summary>
    private DateTime _fetchTime;
    private string _path;
    private bool _found;

    private readonly object _locker = new object();

    public static void ResolveVersion(string geoIpDbVersion, Action<string> callback, bool make = false)
    {
        // NumberStyles.None accepts digits only, so "1" parses while " 1" or "+1" report an
        // unknown version through the callback.
        if (!int.TryParse(geoIpDbVersion, System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out var geoIdDb))
        {
            callback(GetError(Resources.geoip_update_unknown_version));
            return;
        }

        switch ((GeoIPDBVersion)geoIdDb)
        {
            case GeoIPDBVersion.Lite:
                GeoIpDbLiteUpdate.Fetch(callback, make);
                break;
            case GeoIPDBVersion.Max:
                GeoIpDbMaxUpdate.Fetch(callback, make);
                break;
            default:
                callback(GetError(Resources.geoip_update_unknown_version));
                break;
        }
    }
    
    public LocaleResolver(GeoIPDBVersion geoIpDb,
        Action<PageSet, Action<PageSet>> firehoseProxy,
        Func<DateTime> getCurrentTime = null)
    {
        _geoIpDb = geoIpDb;
        _firehoseProxy = firehoseProxy;
        // The clock is injectable so that a supplied time can drive expiry; by default UTC is
        // used.
        _getCurrentTime = getCurrentTime ?? (() => DateTime.UtcNow);
    }

    public void Fetch(Action<string> callback, bool force = false)
    {
        string result = null;
        lock (_locker)
        {
            if (_callbacks != null)
            {
                // A 257th waiting caller gets an error immediately instead of joining the queue.
                if (_callbacks.Count >= 256)
                {
                    result = GetError(Resources.geoip_update_too_many_callbacks);
                }
                else
                {
                    _callbacks.Add(callback);
                    return;
                }
            }
            else if (_getCurrentTime() >= _fetchTime)
            {
                _callbacks = new List<Action<string>> {callback};
            }
            else if (force && !_found)
            {
                _callbacks = new List<Action<string>> {callback};
            }
            else
            {
                result = _path;
            }
        }
        
        // Cached values and the queue-full error are delivered outside the lock, on the caller's
        // thread.
        if (result != null)
        {
            InvokeCallback(callback, result);
            return;
        }

        try
        {
            // Builds the request for this instance's version, and the transport reports the reply
            // to ProcessRpl.
            _firehoseProxy(
                new PageSet {Mode = Choice.Value1, x = cv.b[_geoIpDb]},
                ProcessRpl);
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(Resources.geoip_update_firehose_exception, ex));
            // A synchronous transport failure is handled as a failed reply, so queued callers are
            // still released and _callbacks is reset.
            ProcessRpl(null);
        }
    }

    private void ProcessRpl(PageSet rpl)
    {
        // ReSharper disable once SuggestVarOrType_SimpleTypes
        bool found = rpl != null && rpl.et_;
        string path;
        // A reply counts as found only when it is non-null and its et_ flag is set.
        if (found)
        {
            try
            {
                // Rebuilds the entries into a fresh PageSet carrying only these five fields, and
                // the result of a() on it is the string passed to callers. Any exception here
                // turns the result into an error.
                PageSet copy = new PageSet
                {
                    Entries = rpl.Entries.Select(x => new PageFilter
                    {
                        Title = x.Title,
                        bus = x.bus,
                        Offset = x.Offset,
                        Limit = x.Limit,
                        Created = x.Created
                    }).ToArray()
                };
                path = copy.a();
            }
            catch (Exception ex)
            {
                Logger.j(string.Format(Resources.geoip_update_save_exception, ex));
                found = false;
                path = GetError(Resources.geoip_update_save_error);
            }
        }
        else
        {
            path = GetError(Resources.geoip_update_fetch_error);
        }

        Action<string>[] callbacks;
        lock (_locker)
        {
            _path = path;
            _found = found;
            // A success is cached for 60 minutes and a failure for 1. For example, after a failure
            // at 10:00, calls before 10:01 get the cached error unless they pass force.
            _fetchTime = _getCurrentTime().AddMinutes(found ? 60 : 1);
            // Taking the list and clearing it under the lock lets new Fetch calls start a fresh
            // request while these callbacks run.
            callbacks = _callbacks.ToArray();
            _callbacks = null;
        }

        foreach (Action<string> callback in callbacks)
        {
            InvokeCallback(callback, path);
        }
    }

    private static void SendRequest(PageSet request, Action<PageSet> callback)
    {
        ServiceTask.StartBackground(new Connection(request)
        {
            MaxAttempts = 0,
            Completed = (sender, args) =>
            {
                Connection connection = (Connection) sender;
                // Only a connection reporting IsStopped passes its Response on. Any other
                // completion is passed as null, which ProcessRpl treats as a failure.
                callback(connection.IsStopped ? connection.Response : null);
            }
        });
    }

    private static void InvokeCallback(Action<string> callback, string value)
    {
        // Exceptions from a callback are logged and swallowed, so one failing callback does not
        // stop the rest of the loop in ProcessRpl.
        try
        {
            callback(value);
        }
        catch (Exception ex)
        {
            Logger.j(string.Format(Resources.geoip_update_invoke_exception, ex));
        }
    }

    private static string GetError(string what)
    {
        // ReSharper disable once SuggestVarOrType_BuiltInTypes
        PageSet error = new PageSet {t = what};
        // Uses the same a() call as ProcessRpl, on a PageSet holding the message in t, so callers
        // receive a string from a() on both paths.
        return error.a();
    }
}
