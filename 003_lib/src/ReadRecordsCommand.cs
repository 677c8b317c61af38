using System.Collections.Generic;

sealed class ReadRecordsCommand : ListCommandBase<Record>
{
	protected override ItemProvider Serializer => new DefaultRecordSerializer();

	public override void Execute(string[] args)
	{
		if(!this.a(args, out var firstValue, out var secondValue))
			return;

		new EventSubscriber
		{
			cau = (sender, payload) => BindingFinalizer.z(this.a(secondValue, firstValue))
		}.b();
	}

	protected override Record CreateRecord(Dictionary<string, object> values) => Record.d(values);
}
