using System;
using System.Threading;

sealed class StatusEventCommand : SignalCommandBase
{
	public override ushort Order => 2;
	public override string Title => Resources.a(22705);

	public override void Execute(string[] args)
	{
		BindingSetup.a();
		var readySignal = new AutoResetEvent(false);

		BindingFinalizer.by += (sender, eventArgs) =>
		{
			Console.WriteLine(eventArgs.a.e);
			readySignal.Set();
		};

		BindingFinalizer.g();
		readySignal.WaitOne();
	}
}
