using System;
using System.Linq;

sealed class ListFilterCommand : CommandBase2
{
	public override ushort Order => 3;
	public override string Title => Resources.a(23275);

	protected override string Summary => Resources.a(23280);

	protected override ArgumentSpec[] Parameters => new []
	{
		new ArgumentSpec(Resources.a(23170), Resources.a(23181))
	};

	public override void Execute(string[] args)
	{
		new EventSubscriber
		{
			cat = false,
			cau = (sender, payload) =>
			{
				var records = Resources.a(23212) == args[2]
					? payload.ccu
					: payload.ccu.Where(record => record.g == args[2]).ToArray();

				if(ArrayUtils.c(records))
				{
					Console.WriteLine(Resources.a(23214));
					return;
				}

				ArrayUtils.a(records, record => Console.WriteLine(Formatter.p<object>(record.c(), 0, true, Resources.a(23111), null, false)));
			}
		}.b();
	}
}
