/// <summary>
/// Forwards events of the ProtocolMonitor component to worker actions: login attempts and rejected
/// logins both raise LoginAttemptAction, successes raise LoginSuccessAction and errors raise
/// ErrorAction. AttachHandlers subscribes all four handlers before calling Start on the monitor.
/// Each use of the Monitor property calls GetComponent with Root and casts the result to
/// ProtocolMonitor. Handlers do no filtering; each passes its MonitorEventArgs unchanged to Raise.
/// </summary>
internal class ProtocolMonitorWorker : MonitorWorker
{
	protected override string DisplayName => StringTable.Get(20381);
	#region Constructors / Destructors



	// =========================================================================================================
	// Constructor - ProtocolMonitorWorker            General Constructor
	// =========================================================================================================
	internal ProtocolMonitorWorker(MonitorContext context) : base(context)
	{
	}



	#endregion Constructors / Destructors

	#region Properties


	private ProtocolMonitor Monitor => (ProtocolMonitor)WorkerBase.GetComponent(typeof(ProtocolMonitor), base.Root);


	#endregion Properties

	#region Hook Methods


	// =========================================================================================================
	// Method - AttachHandlers (MonitorWorker override)
	// =========================================================================================================
	protected override void AttachHandlers()
	{
		Monitor.LoginAttempt	+= OnLoginAttempt;
		Monitor.LoginRejected	+= OnLoginRejected;
		Monitor.LoginSuccess	+= OnLoginSuccess;
		Monitor.Error			+= OnError;

		Monitor.Start();
	}


	#endregion Hook Methods

	#region Methods


	private void OnLoginAttempt(object sender, MonitorEventArgs e)
	{
		Raise(LoginAttemptAction, e);
	}

	private void OnLoginRejected(object sender, MonitorEventArgs e)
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


	#endregion Methods

}
