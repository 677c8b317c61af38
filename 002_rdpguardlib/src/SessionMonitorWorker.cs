/// <summary>
/// Relays four events of the SessionMonitor component to worker actions: LoginAttempt raises
/// LoginAttemptAction, and Information, Warning and Error raise the action of the same kind.
/// AttachHandlers subscribes these four handlers and then starts the monitor. The Monitor property
/// calls GetComponent with Root on each use and casts the result to SessionMonitor. Unlike the
/// protocol and service workers, nothing here handles a login success; each handler passes its
/// MonitorEventArgs unchanged to Raise.
/// </summary>
internal class SessionMonitorWorker : MonitorWorker
{
	protected override string DisplayName => StringTable.Get(20032);
	#region Constructors / Destructors



	// =========================================================================================================
	// Constructor - SessionMonitorWorker            General Constructor
	// =========================================================================================================
	internal SessionMonitorWorker(MonitorContext context) : base(context)
	{
	}



	#endregion Constructors / Destructors

	#region Properties


	private SessionMonitor Monitor => (SessionMonitor)WorkerBase.GetComponent(typeof(SessionMonitor), base.Root);


	#endregion Properties

	#region Hook Methods


	// =========================================================================================================
	// Method - AttachHandlers (MonitorWorker override)
	// =========================================================================================================
	protected override void AttachHandlers()
	{
		Monitor.LoginAttempt	+= OnLoginAttempt;
		Monitor.Information		+= OnInformation;
		Monitor.Warning			+= OnWarning;
		Monitor.Error			+= OnError;

		Monitor.Start();
	}


	#endregion Hook Methods

	#region Methods


	private void OnLoginAttempt(object sender, MonitorEventArgs e)
	{
		Raise(LoginAttemptAction, e);
	}

	private void OnInformation(object sender, MonitorEventArgs e)
	{
		Raise(InformationAction, e);
	}

	private void OnWarning(object sender, MonitorEventArgs e)
	{
		Raise(WarningAction, e);
	}

	private void OnError(object sender, MonitorEventArgs e)
	{
		Raise(ErrorAction, e);
	}


	#endregion Methods

}
