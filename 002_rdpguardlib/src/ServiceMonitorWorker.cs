/// <summary>
/// Relays the eight events of the ServiceMonitor component one-to-one onto worker actions:
/// LoginAttempt, LoginSuccess, Error, Warning, Connected, Information, Disconnected and Blocked
/// raise LoginAttemptAction, LoginSuccessAction, ErrorAction, WarningAction, ConnectAction,
/// InformationAction, DisconnectAction and BlockedAction. AttachHandlers subscribes every handler
/// and then calls Start, so all subscriptions are in place before the monitor starts. Each use of
/// the Monitor property calls GetComponent with Root and casts the result to ServiceMonitor.
/// Handlers do no filtering; each hands its MonitorEventArgs unchanged to Raise.
/// </summary>
internal class ServiceMonitorWorker : MonitorWorker
{
	protected override string DisplayName => StringTable.Get(20427);
	#region Constructors / Destructors



	// =========================================================================================================
	// Constructor - ServiceMonitorWorker            General Constructor
	// =========================================================================================================
	internal ServiceMonitorWorker(MonitorContext context) : base(context)
	{
	}



	#endregion Constructors / Destructors

	#region Properties


	private ServiceMonitor Monitor => (ServiceMonitor)WorkerBase.GetComponent(typeof(ServiceMonitor), base.Root);


	#endregion Properties

	#region Hook Methods


	// =========================================================================================================
	// Method - AttachHandlers (MonitorWorker override)
	// =========================================================================================================
	protected override void AttachHandlers()
	{
		Monitor.LoginAttempt	+= OnLoginAttempt;
		Monitor.LoginSuccess	+= OnLoginSuccess;
		Monitor.Error			+= OnError;
		Monitor.Warning			+= OnWarning;
		Monitor.Connected		+= OnConnected;
		Monitor.Information		+= OnInformation;
		Monitor.Disconnected	+= OnDisconnected;
		Monitor.Blocked			+= OnBlocked;

		Monitor.Start();
	}


	#endregion Hook Methods

	#region Methods


	private void OnLoginAttempt(object sender, MonitorEventArgs e)
	{
		Raise(LoginAttemptAction, e);
	}

	private void OnLoginSuccess(object sender, MonitorEventArgs e)
	{
		Raise(LoginSuccessAction, e);
	}

	private void OnError(object sender, MonitorEventArgs e)
	{
		Raise(ErrorAction, e);
	}

	private void OnWarning(object sender, MonitorEventArgs e)
	{
		Raise(WarningAction, e);
	}

	private void OnConnected(object sender, MonitorEventArgs e)
	{
		Raise(ConnectAction, e);
	}

	private void OnInformation(object sender, MonitorEventArgs e)
	{
		Raise(InformationAction, e);
	}

	private void OnDisconnected(object sender, MonitorEventArgs e)
	{
		Raise(DisconnectAction, e);
	}

	private void OnBlocked(object sender, MonitorEventArgs e)
	{
		Raise(BlockedAction, e);
	}


	#endregion Methods

}
