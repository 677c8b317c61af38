/*
 * Exposes static SessionStarted, SessionStopped and Flushed events and a static EnsureReady check
 * on addresses. The raisers pass an array of cache entries to subscribers as ItemsEventArgs, then
 * write an info log. That log is either a count when there are several entries or the single
 * entry's alert address. EnsureReady runs an address through three checks in a fixed order:
 * validity, a DeviceValidator match, then membership in PolicyStore. Callers choose whether a
 * failed check throws or just returns false.
 */
using System;
using System.Linq;
using System.Threading;

static partial class NotificationHub
{ private
  static EventHandler<ItemsEventArgs>
                                     NotificationHub_SessionStartedEventHandler;

  public
  static event EventHandler<ItemsEventArgs>  SessionStarted
  { add
      {
        EventHandler<ItemsEventArgs> oldValue,
                                     newValue;

        while ( ( oldValue =                                            NotificationHub_SessionStartedEventHandler        ) !=
                Interlocked.CompareExchange( ref NotificationHub_SessionStartedEventHandler,
                                             newValue = (EventHandler<ItemsEventArgs>)Delegate.Combine( oldValue, value ),
                                             oldValue
                                           )
              );
      }
    // Same retry loop as add, using Delegate.Remove; removing a handler that is not subscribed
    // leaves the field value unchanged.
    remove
      {
        EventHandler<ItemsEventArgs> oldValue,
                                     newValue;

        while ( ( oldValue =                                            NotificationHub_SessionStartedEventHandler        ) !=
                Interlocked.CompareExchange( ref NotificationHub_SessionStartedEventHandler,
                                             newValue = (EventHandler<ItemsEventArgs>)Delegate.Remove( oldValue, value ),
                                             oldValue
                                           )
              );
      }
  }

  private
  static void OnSessionStarted( CacheEntry[] inEntries
                              )
  { EventHandler<ItemsEventArgs>    eventHandler;

    // The field is copied to a local first, so a concurrent unsubscribe cannot make it null
    // between the check and the call.
    if ( ( eventHandler = NotificationHub_SessionStartedEventHandler ) !=
                                                                       default
       )
    { eventHandler.Invoke( null,
                           new ItemsEventArgs( inEntries )
                         );
    }

    // With two or more entries only the count is logged. With exactly one, its address is logged.
    // An empty array falls through to inEntries[0] and throws IndexOutOfRangeException.
    if ( inEntries.Count() > 1 )
    { Logger.Info( string.Format( StringTable.Get( 2754 ),
                                  inEntries.Count()
                                )
                 );
      return;
    }

    Logger.Info( string.Format( StringTable.Get( 2875 ),
                                inEntries[ 0 ].Alert.Address
                              )
               );
  }

  private
  static EventHandler<ItemsEventArgs>
                                     NotificationHub_SessionStoppedEventHandler;

  public
  static event EventHandler<ItemsEventArgs>  SessionStopped
  { add
      {
        EventHandler<ItemsEventArgs> oldValue,
                                     newValue;

        while ( ( oldValue =                                            NotificationHub_SessionStoppedEventHandler        ) !=
                Interlocked.CompareExchange( ref NotificationHub_SessionStoppedEventHandler,
                                             newValue = (EventHandler<ItemsEventArgs>)Delegate.Combine( oldValue, value ),
                                             oldValue
                                           )
              );
      }
    remove
      {
        EventHandler<ItemsEventArgs> oldValue,
                                     newValue;

        while ( ( oldValue =                                            NotificationHub_SessionStoppedEventHandler        ) !=
                Interlocked.CompareExchange( ref NotificationHub_SessionStoppedEventHandler,
                                             newValue = (EventHandler<ItemsEventArgs>)Delegate.Remove( oldValue, value ),
                                             oldValue
                                           )
              );
      }
  }

  private
  static void OnSessionStopped( CacheEntry[] inEntries
                              )
  { EventHandler<ItemsEventArgs>    eventHandler;

    // Same snapshot-then-invoke pattern as OnSessionStarted, guarding against a concurrent
    // unsubscribe.
    if ( ( eventHandler = NotificationHub_SessionStoppedEventHandler ) !=
                                                                       default
       )
    { eventHandler.Invoke( null,
                           new ItemsEventArgs( inEntries )
                         );
    }

    // Same count-versus-single logging as OnSessionStarted, with its own messages; an empty array
    // throws at inEntries[0] here too.
    if ( inEntries.Count() > 1 )
    { Logger.Info( string.Format( StringTable.Get( 2346 ),
                                  inEntries.Count()
                                )
                 );
      return;
    }

    Logger.Info( string.Format( StringTable.Get( 2418 ),
                                inEntries[ 0 ].Alert.Address
                              )
               );
  }

  private
  static EventHandler
                     NotificationHub_FlushedEventHandler;

  public
  static event EventHandler  Flushed
  { add
      {
        EventHandler oldValue,
                     newValue;

        // Same compare-and-swap subscribe loop as the session events, for a plain EventHandler.
        while ( ( oldValue =                                            NotificationHub_FlushedEventHandler        ) !=
                Interlocked.CompareExchange( ref NotificationHub_FlushedEventHandler,
                                             newValue = (EventHandler)Delegate.Combine( oldValue, value ),
                                             oldValue
                                           )
              );
      }
    remove
      {
        EventHandler oldValue,
                     newValue;

        while ( ( oldValue =                                            NotificationHub_FlushedEventHandler        ) !=
                Interlocked.CompareExchange( ref NotificationHub_FlushedEventHandler,
                                             newValue = (EventHandler)Delegate.Remove( oldValue, value ),
                                             oldValue
                                           )
              );
      }
  }

  /// <summary>
  /// Returns true only if all three checks pass; the first failing check decides the outcome and
  /// later checks are not run.
  /// </summary>
  public
  static bool EnsureReady( IpAddressRange inAddress,
                           bool           inThrow = false
                         )
  { if ( !inAddress.IsValid )
    { if ( inThrow )
      { throw new InvalidOperationException( string.Format( StringTable.Get( 64039 ),
                                                            inAddress
                                                          )
                                           );
      }
      // An invalid address returns false without logging, unlike the two later checks.
      return false;
    }

    // With inThrow set, each failed check throws InvalidOperationException with the address in the
    // message instead of returning.
    if ( DeviceValidator.Matches( inAddress ) )
    { if ( inThrow )
      { throw new InvalidOperationException( string.Format( StringTable.Get( 64167 ),
                                                            inAddress
                                                          )
                                           );
      }
      Logger.Info( string.Format( StringTable.Get( 64335 ),
                                  inAddress
                                )
                 );
      return false;
    }

    if ( PolicyStore.Instance.Contains( inAddress ) )
    { if ( inThrow )
      { throw new InvalidOperationException( string.Format( StringTable.Get( 64364 ),
                                                            inAddress
                                                          )
                                           );
      }
      Logger.Info( string.Format( StringTable.Get( 64440 ),
                                  inAddress
                                )
                 );
      return false;
    }

    return true;
  }
}
