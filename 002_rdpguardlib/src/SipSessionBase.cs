/*
 * Abstract base for session monitors, exposing event handlers for start, stop, sent and received
 * messages and call states, and turning Activate into a call to its own Start. Create picks the
 * concrete session from settings.Mode, then from Kind for collectors or Kind4 for relays. Any
 * unlisted value throws NotImplementedException, with the numeric value appended to a table
 * message.
 */
using System;

abstract class SipSessionBase : ActiveMonitorBase
{
  internal EventHandler<PayloadEnvelope> Started;

  internal EventHandler<PayloadEnvelope> Stopped;

  internal EventHandler<PayloadEnvelope> MessageReceived;

  internal EventHandler<PayloadEnvelope> MessageSent;

  internal EventHandler<PayloadEnvelope> Ringing;

  internal EventHandler<PayloadEnvelope> Answered;

  internal EventHandler<PayloadEnvelope> Hangup;

  internal SipSessionBase(TrackerSettings settings)
    : base(settings)
  {
  }

  /// <summary>
  /// Sessions that wrap one shared worker name themselves through LookupKey and attach to it in Start.
  /// </summary>
  protected virtual string LookupKey => null;

  /// <summary>
  /// Falls back to the base name whenever LookupKey returns null, which is the default here.
  /// </summary>
  protected override string DisplayName => LookupKey ?? base.DisplayName;

  /// <summary>
  /// Declared new virtual, hiding the base Start; Activate calls this one, so subclasses override
  /// it instead.
  /// </summary>
  protected new virtual void Start()
  {
  }

  protected override void Activate() => Start();

  internal static SipSessionBase Create(TrackerSettings settings)
  {
    switch (settings.Mode)
    {
      case ModeKind.a:
        return SipSessionBase.CreateCollector(settings);
      case ModeKind.b:
        return SipSessionBase.CreateRelay(settings);
      default:
        // The enum is cast to int so the message carries its number even for values without a
        // named case.
        throw new NotImplementedException(StringTable.bj(3652) + ((int)settings.Mode).ToString());
    }
  }

  private static SipSessionBase CreateCollector(TrackerSettings settings)
  {
    switch (settings.Kind)
    {
      case Tristate.Neutral:
        return new PrimaryCollector(settings);
      case Tristate.Positive:
        return new SecondaryCollector(settings);
      default:
        throw new NotImplementedException(StringTable.bj(3260) + ((int)settings.Kind).ToString());
    }
  }

  private static SipSessionBase CreateRelay(TrackerSettings settings)
  {
    switch (settings.Kind4)
    {
      case ProfileClass.a:
        return new EventBinder(settings);
      case ProfileClass.b:
        return new ChannelSubscriber(settings);
      case ProfileClass.c:
        return new BeaconEventRelay(settings);
      case ProfileClass.d:
        return new ProfileEventRelay(settings);
      case ProfileClass.e:
        return new CacheRelaySession(settings);
      case ProfileClass.f:
        return new UpdatesPollerSession(settings);
      case ProfileClass.g:
        return new SessionEventRelay(settings);
      case ProfileClass.h:
        return new kl(settings);
      case ProfileClass.i:
        return new km(settings);
      default:
        throw new NotImplementedException(StringTable.bj(3298) + ((int)settings.Kind4).ToString());
    }
  }
}
