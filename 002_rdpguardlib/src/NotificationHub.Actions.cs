using System;
using System.Linq;

/// <summary>
/// Blocking and unblocking: every block and unblock goes through these members, which change the
/// firewall rules (RecordHub) and then raise SessionStarted / SessionStopped / Flushed. fromClient
/// marks requests that came from a pipe client; those are checked with exceptions, the others only
/// logged.
/// </summary>
static partial class NotificationHub
{
  private static readonly object SyncRoot = new object();

  /// <summary>
  /// Blocks the alert's address for the block time set for its source (DefaultHours unless a rule
  /// sets another).
  /// </summary>
  public static void Trace( Alert inAlert, bool fromClient )
  { double hours = ServiceSettings2.Instance.GetHours( StatusTable.Instance[ inAlert.Label ] );

    Block( inAlert, DateTime.Now.AddHours( hours ), string.Empty, fromClient );
  }

  /// <summary>
  /// Blocks the alert's address until the given time (a rule's pending block).
  /// </summary>
  public static void TraceWithTime( Alert inAlert, CacheEntry2 inRule, DateTime inUntil, bool fromClient )
  { Block( inAlert, inUntil, string.Empty, fromClient );
  }

  /// <summary>
  /// Blocks the alerts' addresses with no end time under the list key. Returns 0 when done, 1 when a
  /// block failed.
  /// </summary>
  public static int ValidateSessions( Alert[] inAlerts, string inKey, bool fromClient )
  { try
    { var entries = inAlerts.Where( x => EnsureReady( x.ala, false ) )
                            .Select( x => new CacheEntry { aqq = x, aqt = inKey ?? string.Empty } )
                            .ToArray();
      if ( entries.Length == 0 )
      { return 0;
      }

      lock ( SyncRoot )
      { RecordHub.Instance.InsertItems( entries, inKey );
      }
      OnSessionStarted( entries );
      return 0;
    }
    catch ( Exception ex )
    { if ( fromClient )
      { throw;
      }
      Logger.Error( ex.ToString() );
      return 1;
    }
  }

  /// <summary>
  /// Keeps only the given entries: every blocked entry that is not among them and whose block time
  /// is up is unblocked. An entry blocked after the caller read the list is not among them and is
  /// kept.
  /// </summary>
  public static void SyncRules( CacheEntry[] inActive, bool fromClient )
  { var expired = RecordHub.Instance.Items.Where( x => !inActive.Contains( x ) && x.IsExpired ).ToArray();

    if ( expired.Length > 0 )
    { f( expired, fromClient );
    }
  }

  /// <summary>
  /// Unblocks the given entries.
  /// </summary>
  public static void DropRecords( CacheEntry[] inEntries, bool fromClient ) => f( inEntries, fromClient );

  /// <summary>
  /// Unblocks the given entries (by address).
  /// </summary>
  public static void f( CacheEntry[] inEntries, bool fromClient )
  { if ( inEntries == null || inEntries.Length == 0 )
    { return;
    }

    var ranges = inEntries.Select( x => x.Target.Range ).Distinct().ToArray();
    CacheEntry[] removed;
    lock ( SyncRoot )
    { removed = RecordHub.Instance.Items.Where( x => ranges.Contains( x.Target.Range ) ).ToArray();
      RecordHub.Instance.RemoveByKeys( ranges );
    }

    if ( removed.Length > 0 )
    { OnSessionStopped( removed );
    }
  }

  /// <summary>
  /// Unblocks everything.
  /// </summary>
  public static void g( bool fromClient )
  { CacheEntry[] removed;
    lock ( SyncRoot )
    { removed = RecordHub.Instance.Items;
      RecordHub.Instance.ClearAll();
    }

    if ( removed.Length > 0 )
    { OnSessionStopped( removed );
    }
    NotificationHub_FlushedEventHandler?.Invoke( null, EventArgs.Empty );
  }

  private static void Block( Alert inAlert, DateTime inUntil, string inKey, bool fromClient )
  { if ( !EnsureReady( inAlert.ala, fromClient ) )
    { return;
    }

    var entry = new CacheEntry { aqq = inAlert, aqr = inUntil, aqt = inKey };
    lock ( SyncRoot )
    { var existing = RecordHub.Instance.Items.FirstOrDefault( x => x.Target.Range == inAlert.ala );
      if ( existing != null )
      { // A second block of an address only moves its end time.
        RecordHub.Instance.Replace( entry );
      }
      else
      { RecordHub.Instance.InsertItem( entry );
      }
    }
    OnSessionStarted( new[] { entry } );
  }
}
