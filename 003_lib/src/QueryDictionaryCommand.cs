using System.Collections.Generic;

sealed class QueryDictionaryCommand : DictionaryCommandBase<Record>
{
	protected override ItemProvider Serializer => new DefaultRecordSerializer();

	public override void Execute(string[] args)
	{
		if(!this.a(args, out var firstValue, out var secondValue))
			return;

		new EventSubscriber
		{
			cat = false,
			cau = (sender, payload) => this.a(secondValue, firstValue, payload.ccu)
		}.b();
	}

	protected override Dictionary<string, object> ToDictionary(Record record) => record.c();
}
