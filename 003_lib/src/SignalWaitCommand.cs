using System;
using System.Threading;

sealed class SignalWaitCommand : SignalCommandBase
{
	public override ushort Order => 3;
	public override string Title => Resources.a(22745);

	protected override string Summary => Resources.a(22754);

	protected override ArgumentSpec[] Parameters => new []
	{
		new ArgumentSpec(Resources.a(22660), Resources.a(22668))
	};

	public override void Execute(string[] args)
	{
		BindingSetup.a();
		var completionSignal = new AutoResetEvent(false);

		BindingFinalizer.by += (sender, eventArgs) =>
		{
			if(eventArgs.a.g)
			{
				completionSignal.Set();
				return;
			}

			BindingFinalizer.bz += (statusSender, statusArgs) =>
			{
				Console.WriteLine(statusArgs.a.g ? Messages.b : Messages.a(statusArgs.a.cfa));
				completionSignal.Set();
			};

			Console.WriteLine(Messages.cfc);
			Console.WriteLine();
			BindingFinalizer.i(args[2]);
		};

		BindingFinalizer.g();
		completionSignal.WaitOne();
	}
}
