internal partial class EventBinder : ModuleBase
{
	internal EventBinder(TrackerSettings context)
		: base(context)
	{
	}

	#region Properties

	private MessageParser Parser
	{
		get { return (MessageParser)WorkerBase.Create(typeof(MessageParser), Context); }
	}

	protected override string Name
	{
		get { return StringTable.Get(2902); }
	}

	#endregion

	protected override void SubscribeEvents()
	{
		Parser.UnknownUser += OnUnknownUser;
		Parser.LoginFailed += OnLoginFailed;
		Parser.AccountDisabled += OnAccountDisabled;
		Parser.HostRejected += OnHostRejected;
		Parser.AccessDenied += OnAccessDenied;
		Parser.ClientRejected += OnClientRejected;
		Parser.ConnectFailed += OnConnectFailed;
		Parser.SessionAborted += OnSessionAborted;

		Parser.Start();
	}

	#region Event handlers

	private void OnUnknownUser(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(UnknownUserEvent, args);
	}

	private void OnLoginFailed(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(LoginFailedEvent, args);
	}

	private void OnAccountDisabled(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(AccountDisabledEvent, args);
	}

	private void OnHostRejected(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(HostRejectedEvent, args);
	}

	private void OnAccessDenied(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(AccessDeniedEvent, args);
	}

	private void OnClientRejected(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(ClientRejectedEvent, args);
	}

	private void OnConnectFailed(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(ConnectFailedEvent, args);
	}

	private void OnSessionAborted(object sender, PayloadEnvelope args)
	{
		((IEventRouter)this).Route(SessionAbortedEvent, args);
	}

	#endregion
}
