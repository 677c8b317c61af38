/*
 * Listens to a set of Windows event-log ids and turns matching records into alerts. Activate
 * starts a GenericEventMonitor whose RecordWritten callback is OnRecordWritten. That callback
 * parses each record and raises Updated for id 18456, unless a configured filter excludes it. It
 * raises FailureNotified for ids 17832 and 17836.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

sealed class EventLogWatchTask : ActiveMonitorBase
{ internal
  EventHandler<PayloadEnvelope> FailureNotified;

  protected
  override string DisplayName
                             => StringTable.Get( 2618 );

  private
  FilterSettings Settings => (FilterSettings)Host;

  internal
  EventLogWatchTask( FilterSettings aFilterSettings
                   ) : base( aFilterSettings
                           )
  {}

  protected
  override void Activate()
  { if ( EnumerableExtensions.IsNullOrEmpty( Settings.Ids ) )
    { Logger.Error( DisplayName + StringTable.Get( 2792 ) );
      return;
    }

    new GenericEventMonitor( Settings.Ids )
    { RecordWritten = OnRecordWritten
    }.Start2();
  }

  private
  void OnRecordWritten( object                      aSender,
                        EventRecordWrittenEventArgs aArgs
                      )
  { try
    { RecordParser record = new RecordParser( aArgs.EventRecord );

      Alert alert = new Alert
                    { Address = record.Level,
                      Source  = record.Provider
                    };

      // An excluded 18456 record returns early; since one id cannot equal both 18456 and
      // 17832/17836, the early return never hides a failure notification.
      if ( record.EventId == 18456 )
      { if ( IsExcluded( record ) )
        { Logger.Debug( DisplayName + StringTable.Get( 2863 ) );
          return;
        }

        RaiseOne( Updated, alert );
      }

      if ( record.EventId == 17832 ||
           record.EventId == 17836
         )
      { RaiseOne( FailureNotified, alert );
      }
    }
    catch ( Exception ex )
    { Logger.Error( string.Format( StringTable.Get( 2938 ),
                                   DisplayName,
                                   ex
                                 )
                  );
      Diagnostics2.Instance.Report( ex, null );
    }
  }

  private
  bool IsExcluded( EventRecordInfo aRecord
                 )
  => Settings.Filters
             .Any( F => !string.IsNullOrWhiteSpace( F ) &&
                        aRecord.Fields
                               .Any( P => P.Value.Contains( F ) )
                 );
}
