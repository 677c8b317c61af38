using System;
using System.Linq;

sealed class ResultExportCommand : CommandBase2
{
	public override ushort Order => 7;
	public override string Title => Resources.a(23105);

	protected override string Summary => Resources.a(23117);

	protected override ArgumentSpec[] Parameters => bwo.Select(binding => new ArgumentSpec(binding.f, binding.g)).ToArray();

	public override void Execute(string[] args)
	{
		var record = new Record
		{
			ccr = args[2],
			ccs = ushort.Parse(args[3]),
			cct = ValueParser.d(args[4]),
			e = args[5],
			f = args[6]
		};

		new EventSubscriber
		{
			cau = (sender, payload) => BindingFinalizer.z(payload.ccu.Concat(new [] { record }).ToArray()),
			e = (sender, payload) => Console.WriteLine(record.g ?? string.Empty)
		}.b();
	}
}
