using System;
using System.Threading;

sealed class WaitEventCommand : SignalCommandBase
{
	public override ushort Order => 2;
	public override string Title => Resources.a(22875);

	public override void Execute(string[] args)
	{
		BindingSetup.a();
		var doneSignal = new AutoResetEvent(false);

		BindingFinalizer.by += (sender, eventArgs) =>
		{
			var info = eventArgs.a;
			if(info.g)
			{
				Console.WriteLine(Resources.a(22880));
				BindingFinalizer.k();
			}

			if(info.g)
				return;

			if(info.cfb == 0)
				Console.WriteLine(Resources.a(22899));
			else
				Console.WriteLine(string.Format(Resources.a(22793), info.cfb));

			doneSignal.Set();
		};

		BindingFinalizer.cc += (sender, eventArgs) =>
		{
			var count = eventArgs.a.c;
			if(count == 0)
				Console.WriteLine(Resources.a(22824));
			else
				Console.WriteLine(string.Format(Resources.a(22724), count));

			doneSignal.Set();
		};

		BindingFinalizer.g();
		doneSignal.WaitOne();
	}
}
