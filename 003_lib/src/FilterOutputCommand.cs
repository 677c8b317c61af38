using System.Linq;

sealed class FilterOutputCommand : CommandBase2
{
	public override ushort Order => 3;
	public override string Title => Resources.a(22919);

	protected override string Summary => Resources.a(22926);

	protected override ArgumentSpec[] Parameters => new []
	{
		new ArgumentSpec(Resources.a(22957), Resources.a(22952))
	};

	public override void Execute(string[] args)
	{
		new EventSubscriber
		{
			cau = (sender, payload) => BindingFinalizer.z(payload.ccu.Where(record => Resources.a(22865) != args[2] && record.g != args[2]).ToArray())
		}.b();
	}
}
