using System.Collections.Generic;

//მითითებული მნიშვნელობების პარამეტრებზე მინიჭება
internal sealed class MappingApplier : MapperBase<Record>
{
	protected override void ApplyMappings(Record[] items, Dictionary<string, string> mappings)
	{
		Bootstrapper.Initialize();

		foreach (Record record in items)
		{
			// Records with no matching key keep their current values, and mapping keys matching no
			// record are ignored.
			if (mappings.ContainsKey(((KeyedRecord)record).Key))
			{
				record.SetValue(Config.Instance, mappings[((KeyedRecord)record).Key]);
			}
		}

		Config.Instance.Save();
		Flusher.Flush();
		this.AfterApply();
	}

	protected void AfterApply()
	{
	}
}
