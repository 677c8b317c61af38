/// <summary>
/// Relays alerts from two inner monitors under this task's own events. Activate always starts a
/// ScopedSubscription, plus either a CollectorFactory collector on Windows 7 or an EventCorrelator
/// elsewhere. Each inner monitor's Updated and Removed are forwarded through Dispatch.
/// </summary>
sealed class EventRelayTask : ActiveMonitorBase
{ internal
  EventRelayTask( ServiceSettings aServiceSettings
                ) : base( aServiceSettings
                        )
  {}

  protected
  override string DisplayName
                             => StringTable.Get( 50622 );

  /// <summary>
  /// Joins the display name, a ports label and the host's ports rendered as comma-separated text.
  /// </summary>
  protected
  override string Description
                             => string.Concat( DisplayName,
                                               StringTable.Get( 49800 ),
                                               StatusLabels.Instance[ ResourceKeys.PortsLabel ],
                                               StringTable.Get( 49876 ),
                                               UShortListText.ToCsv( Host.Ports ),
                                               StringTable.Get( 49879 )
                                             );

  protected
  override void Activate()
  { AddMonitor( new
                ScopedSubscription( Host ) );
    AddMonitor( OsVersion.IsWindows7
              ? CollectorFactory.Create( Host as ServiceSettings )
              : new EventCorrelator( Host ) );
  }

  /// <summary>
  /// The handlers are assigned before Start2, so events raised once the monitor is started reach
  /// this task.
  /// </summary>
  private
  void AddMonitor( ActiveMonitorBase inMonitor
                 )
  { inMonitor.Updated  = OnUpdated;
    inMonitor.Removed  = OnRemoved;

    inMonitor.Start2();
  }

  private
  void OnUpdated( object          aSender,
                  PayloadEnvelope aEnvelope
                )
  { Dispatch( Updated, aEnvelope );
  }

  private
  void OnRemoved( object          aSender,
                  PayloadEnvelope aEnvelope
                )
  { Dispatch( Removed, aEnvelope );
  }
}
