/*
 * Tracks SIP requests arriving at the configured local address and port pairs and pairs each with
 * the response sent back, reporting success or authentication failure through the handler given to
 * the constructor. ProcessIncoming takes each packet under one lock and runs Cleanup first. It
 * then parses UDP datagrams directly, or feeds TCP segments to one SegmentReassembler per
 * direction. Every parsed message goes to HandleMessage, where requests wait in pendingRequests,
 * keyed by MakeKey, until a final response arrives or they expire. Both caches are capped, and
 * WarnOverload throttles the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

sealed class SipMessageRouter
{
  /// <summary>
  /// Used both as the wait for a response and as the idle limit for a TCP reassembler.
  /// </summary>
  internal static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(2);

  private readonly HashSet<uint> localAddresses;

  private readonly HashSet<ushort> localPorts;

  private readonly object syncRoot;

  /// <summary>
  /// An entry whose Message is null is a request already reported; it stays to reject repeats until
  /// its Expiry.
  /// </summary>
  private readonly Dictionary<(uint, ushort, uint, ushort, ProtocolType, string, uint, (string, string, string)), CacheEntry> pendingRequests;

  /// <summary>
  /// Keyed source address, source port, destination address, destination port, so each direction of
  /// a connection has its own reassembler.
  /// </summary>
  private readonly Dictionary<(uint, ushort, uint, ushort), SegmentReassembler> reassemblers;

  private readonly Action<ResponseHeader, uint, bool> resultHandler;

  private DateTime nextCleanup;

  private DateTime nextWarning;

  internal SipMessageRouter(IEnumerable<uint> addresses, IEnumerable<ushort> ports, Action<ResponseHeader, uint, bool> handler)
  {
    this.localAddresses = new HashSet<uint>(addresses);
    this.localPorts = new HashSet<ushort>(ports);
    this.syncRoot = new object();
    this.resultHandler = handler;
    this.pendingRequests = new Dictionary<(uint, ushort, uint, ushort, ProtocolType, string, uint, (string, string, string)), CacheEntry>();
    this.reassemblers = new Dictionary<(uint, ushort, uint, ushort), SegmentReassembler>();
  }

  internal void ProcessIncoming(FlowInfo flow, DateTime time)
  {
    // If the destination address + port is considered, it's a request
    // Otherwise it's a response
    bool toLocal = localAddresses.Contains(flow.DestinationAddress) && localPorts.Contains(flow.DestinationPort);
    bool fromLocal = localAddresses.Contains(flow.SourceAddress) && localPorts.Contains(flow.SourcePort);

    // Both true or both false means the packet has no single local endpoint as sender or receiver,
    // so it is skipped.
    if (toLocal == fromLocal)
      return; // Incoming and outgoing source==destination is too much to bother with here

    object lockObject = syncRoot;
    bool lockTaken = false;

    try
    {
      // Exit runs only if lockTaken was set, so a failed Enter never releases a lock it does not
      // hold.
      System.Threading.Monitor.Enter(lockObject, ref lockTaken);

      Cleanup(time);

      if (flow.o == ProtocolType.Udp)
      {
        // Works on UDP packets only
        MemoryStream stream = flow.d();
        // The finally disposes the stream even if parsing throws.
        try
        {
          if (SegmentReassembler.TryParseHeader(stream.ToArray(), out ResponseHeader datagramMessage))
            HandleMessage(flow, datagramMessage, toLocal, time);
        }
        finally
        {
          if (stream != null)
            stream.Dispose();
        }
        return;
      }

      if (flow.o == ProtocolType.Tcp)
      {
        // Works on TCP packets only

        (uint, ushort, uint, ushort) forwardKey = (flow.SourceAddress, flow.SourcePort, flow.DestinationAddress, flow.DestinationPort);
        (uint, ushort, uint, ushort) reverseKey = (flow.DestinationAddress, flow.DestinationPort, flow.SourceAddress, flow.SourcePort);

        // On a FIN both directions are dropped, since either side may close first.
        if (flow.IsFin)
        {
          // FIN
          reassemblers.Remove(forwardKey);
          reassemblers.Remove(reverseKey);
          return;
        }

        // A missing key leaves reassembler null, which sends control to the creation step below.
        reassemblers.TryGetValue(forwardKey, out SegmentReassembler reassembler);

        if (flow.q)
        {
          // SYN
          // Overwrite the reassembler with a new one, if any
          if (reassembler == null || reassembler.InitialSequence != flow.s)
          {
            // If flow.s equals the existing InitialSequence, the reassembler is kept; otherwise
            // the forward one, and for inbound packets also the reverse one, is dropped so a fresh
            // one starts.
            reassemblers.Remove(forwardKey);
            if (toLocal)
              reassemblers.Remove(reverseKey);
            reassembler = null;
          }
        }

        if (reassembler == null)
        {
          // With no reassembler, a segment whose flow.t is 0 and without flow.q cannot start one,
          // so it is ignored.
          if (flow.t == 0 && !flow.q)
            return;
          // Past 512 live reassemblers new flows are refused; old ones are not evicted.
          if (reassemblers.Count >= 512)
          {
            WarnOverload(time);
            return;
          }
          reassembler = new SegmentReassembler(flow.s, flow.q);
          reassemblers.Add(forwardKey, reassembler);
        }

        // Refreshed on every segment, so Cleanup removes only directions idle for CacheLifetime.
        reassembler.LastActivity = time;
        reassembler.ProcessSegment(flow, new Action<ResponseHeader>(segmentMessage => HandleMessage(flow, segmentMessage, toLocal, time)));

        // Checked after ProcessSegment, so data in this segment is still parsed before the
        // direction is forgotten.
        if (flow.IsRst)
        {
          // RST: forget any unfinished messages of this flow
          reassemblers.Remove(forwardKey);
        }

        return;
      }
    }
    finally
    {
      if (lockTaken)
        System.Threading.Monitor.Exit(lockObject);
    }
  }

  private void HandleMessage(FlowInfo flow, ResponseHeader message, bool toLocal, DateTime time)
  {
    // Needs message.aa set; the request path takes only messages sent toward a local endpoint, the
    // response path only those sent from one.
    if (!message.aa || message.m == toLocal)
      return;

    (uint, ushort, uint, ushort, ProtocolType, string, uint, (string, string, string)) key = SipMessageRouter.MakeKey(flow, message);

    // A repeated request is rejected while its key is held, including for CacheLifetime after its
    // response, so each request yields at most one result.
    if (!message.m)
    {
      // Request
      if (pendingRequests.ContainsKey(key))
        return; // Duplicate request
      // Past 8192 pending entries new requests are dropped, not older ones evicted.
      if (pendingRequests.Count >= 8192)
      {
        WarnOverload(time);
        return;
      }
      pendingRequests.Add(key, new CacheEntry() { Message = message, Expiry = time + SipMessageRouter.CacheLifetime });
    }
    else
    {
      // Response
      if (message.n < 200 || !pendingRequests.TryGetValue(key, out CacheEntry entry) || entry.Message == null || entry.Expiry <= time)
        return;

      // Only a final status of 200 or more for a pending, unexpired, unreported request gets here;
      // provisional statuses leave the entry untouched for a later final response.
      ResponseHeader request = entry.Message;

      // Each request is reported only once
      entry.Message = null;
      // The extended entry keeps blocking repeats until Cleanup removes it.
      entry.Expiry = time + SipMessageRouter.CacheLifetime;

      // key.Item1 is the client address, since MakeKey swaps endpoints for responses.
      if (message.n >= 200 && message.n < 300)
      {
        // 200-299 success response
        if (request.z)
          resultHandler(request, key.Item1, true);
      }
      else
      {
        // Since && binds tighter than ||, the challenge checks apply only to 401/407. Example: a
        // 401 with empty x but y matching request.w counts as failure; with both lists empty it
        // does not. Statuses such as 500 report nothing.
        if (message.n == 403 || message.n == 404
          || (message.n == 401 || message.n == 407) && message.x.Length + message.y.Length > 0
          && (message.x.Length == 0 || SipMessageRouter.MatchesChallenges(request.v, message.x))
          && (message.y.Length == 0 || SipMessageRouter.MatchesChallenges(request.w, message.y)))
        {
          // 403 Forbidden, or 404 Not Found, or 401/407 with challenges that match the challenges from the request, is considered authentication failures
          resultHandler(request, key.Item1, false);
        }
      }
    }
  }

  private static bool MatchesChallenges(ResponseHeader.SipHeader[] requestHeaders, ResponseHeader.SipHeader[] responseHeaders)
  {
    // Fails on an empty response list, on any header with a null a, or on any header with g set
    // that has no matching request header.
    if (responseHeaders.Length == 0 || responseHeaders.Any((ResponseHeader.SipHeader header) => header.a == null || header.g && !requestHeaders.Any((ResponseHeader.SipHeader candidate) => SipMessageRouter.IsSameChallenge(candidate, header))))
      return false;

    // Each distinct a value then needs one of its headers matched; headers with a values X, X, Y
    // need one X matched and the Y matched.
    return responseHeaders.GroupBy(header => header.a).All((IGrouping<string, ResponseHeader.SipHeader> group) => group.Any((ResponseHeader.SipHeader header) => requestHeaders.Any((ResponseHeader.SipHeader candidate) => SipMessageRouter.IsSameChallenge(candidate, header))));
  }

  private static bool IsSameChallenge(ResponseHeader.SipHeader first, ResponseHeader.SipHeader second)
  {
    if (!first.e || first.a != second.a || !first.b.Equals(second.b, StringComparison.OrdinalIgnoreCase))
      return false;
    if (!second.g)
      return true;
    // When second.g is set, a match also needs b equal to that table string, neither f set, equal
    // c, and then equal d.
    if (second.b.Equals(StringTable.bj(3631), StringComparison.OrdinalIgnoreCase)
      && !first.f && !second.f && first.c == second.c)
      return first.d == second.d;
    return false;
  }

  private static (uint, ushort, uint, ushort, ProtocolType, string, uint, (string, string, string)) MakeKey(FlowInfo flow, ResponseHeader message)
  {
    // Swapping for responses makes a request from C:5070 to L:5060 and its response from L:5060 to
    // C:5070 both give (C, 5070, L, 5060, ...).
    bool isResponse = message.m;

    return
    (
      isResponse ? flow.DestinationAddress : flow.SourceAddress,
      isResponse ? flow.DestinationPort : flow.SourcePort,
      isResponse ? flow.SourceAddress : flow.DestinationAddress,
      isResponse ? flow.SourcePort : flow.DestinationPort,
      flow.o,
      message.q,
      message.p,
      (message.o, message.r, message.s)
    );
  }

  private void Cleanup(DateTime now)
  {
    // Runs at most once per second, through nextCleanup set at the end.
    if (now < nextCleanup)
      return;

    // Clean up any requests not responded within time
    IEnumerable<KeyValuePair<(uint, ushort, uint, ushort, ProtocolType, string, uint, (string, string, string)), CacheEntry>> expired = pendingRequests.Where(entry => entry.Value.Expiry <= now);
    (uint, ushort, uint, ushort, ProtocolType, string, uint, (string, string, string))[] expiredKeys = expired.Select(entry => entry.Key).ToArray();
    // Keys are copied to an array first because the Dictionary cannot be changed while it is
    // enumerated.
    for (int index = 0; index < expiredKeys.Length; index++)
      pendingRequests.Remove(expiredKeys[index]);

    // Clean up any reassemblers with inactive sources
    IEnumerable<KeyValuePair<(uint, ushort, uint, ushort), SegmentReassembler>> inactive = reassemblers.Where(entry => now - entry.Value.LastActivity >= SipMessageRouter.CacheLifetime);
    (uint, ushort, uint, ushort)[] inactiveKeys = inactive.Select(entry => entry.Key).ToArray();
    for (int index = 0; index < inactiveKeys.Length; index++)
      reassemblers.Remove(inactiveKeys[index]);

    nextCleanup = now.AddSeconds(1);
  }

  private void WarnOverload(DateTime time)
  {
    // If there's a lot of requests, that might be bad for performance
    // Warn at most once per minute
    if (time < nextWarning)
      return;
    // Set before logging, so calls within the next minute return early.
    nextWarning = time.AddMinutes(1);
    Logger.j(StringTable.bj(3793));
  }

  /// <summary>
  /// A class, so HandleMessage can clear Message and extend Expiry in place after TryGetValue.
  /// </summary>
  private sealed class CacheEntry
  {
    internal ResponseHeader Message;
    internal DateTime Expiry;
  }
}
