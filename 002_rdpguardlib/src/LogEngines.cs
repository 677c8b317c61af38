using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Base of the slot-8 workers (ScanSettings): ConfigLoader follows a log file through its tail
/// reader (bdi), EventRecordWatcher reads the same kind of line from an event field. A line that
/// matches the failed-logon pattern gives an entry for the address it names; entries go out through
/// the alert event (bp, connections), which is the monitor's Updated.
/// </summary>
internal abstract class ConfigWorkerBase : WorkerBase
{
	/// <summary>
	/// The log's own line format is not in the tree: a line counts when it says that a logon failed
	/// and names the client's address after that; a user named before the address is kept.
	/// </summary>
	private static readonly Regex FailedLogon = new Regex(
		@"\b(?:fail(?:ed|ure)?|invalid|denied|incorrect|rejected)\b(?:.*?\buser(?:name)?\b[\s:='""]*(?<user>[^\s'"",;]+))?.*?(?<address>\b(?:\d{1,3}\.){3}\d{1,3}\b|(?:[0-9a-f]{0,4}:){2,7}[0-9a-f]{0,4})",
		RegexOptions.Compiled | RegexOptions.IgnoreCase);

	protected TailReader bdi;

	protected ConfigWorkerBase(ScanSettings settings) : base(settings)
	{
	}

	protected new ScanSettings Host => (ScanSettings)base.Host;

	protected EventHandler<PayloadEnvelope> bp => Updated;

	protected EventHandler<PayloadEnvelope> connections => Updated;

	/// <summary>
	/// Only the windows source (a log file on this machine) has a worker here; ScanSettings names
	/// no source for EventRecordWatcher, so any other value throws with its number.
	/// </summary>
	internal static ActiveMonitorBase Create(ScanSettings settings)
	{
		switch (settings.Mode2)
		{
			case OptionKind.windows: return new ConfigLoader(settings);
		}

		throw new NotImplementedException("no implementation for source: " + (int)settings.Mode2);
	}

	protected override void Activate()
	{
		Initialize();
		Start();
	}

	protected virtual void Initialize()
	{
	}

	/// <summary>
	/// Starts the worker's thread (Execute).
	/// </summary>
	protected new virtual void Start() => base.Activate();

	protected bool TryMatch(string line, out Match match)
	{
		match = FailedLogon.Match(line ?? string.Empty);
		return match.Success;
	}

	protected IEnumerable<Alert> BuildEntries(Match match)
	{
		yield return new Alert
		{
			Address = IpAddressRange.Parse(match.Groups["address"].Value),
			UserName = match.Groups["user"].Success ? match.Groups["user"].Value : Alert.NoUser
		};
	}

	protected void c(EventHandler<PayloadEnvelope> handler, Alert[] alerts) => RaiseAll(handler, alerts);

	protected void Exceptions(EventHandler<PayloadEnvelope> handler, IEnumerable<Alert> alerts) => RaiseAll(handler, alerts.ToArray());
}

/// <summary>
/// Slot 3 (ItemOptions): a log of FTP replies. As the other factories choose between their two
/// collectors, Kind chooses the log's form: Neutral, column logs with a header in every host folder
/// (MonitorSession); Positive, plain line logs in the first host folder (PollingMonitor).
/// </summary>
internal static class ItemMonitorFactory
{
	public static ActiveMonitorBase Create(ItemOptions settings)
	{
		switch (settings.Kind)
		{
			case Tristate.Neutral: return new MonitorSession(settings);
			case Tristate.Positive: return new PollingMonitor(settings);
		}

		throw new NotImplementedException("no implementation for kind: " + (int)settings.Kind);
	}
}
