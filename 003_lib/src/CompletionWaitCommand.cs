using System;
using System.Threading;

sealed class CompletionWaitCommand : SignalCommandBase
{
	public override ushort Order => 2;
	public override string Title => Resources.a(22702);

	public override void Execute(string[] args)
	{
		BindingSetup.a();
		var finishedSignal = new AutoResetEvent(false);

		BindingFinalizer.cb += (sender, eventArgs) =>
		{
			Console.WriteLine(eventArgs.a.d ? Messages.c : Messages.a(StatusInfo.g));
			finishedSignal.Set();
		};

		Console.WriteLine(Messages.cfc);
		BindingFinalizer.j();
		finishedSignal.WaitOne();
	}
}
