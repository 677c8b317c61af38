namespace Configuration {
	internal sealed partial class EntryListWindow3 {
		private partial class EntryRow {
			/// <summary>
			/// The grid's four columns: address, comment, created and expires (local time).
			/// </summary>
			public EntryRow(HostEntry entry) {
				this.entry = entry;
				this.Add(entry.Address);
				this.Add(entry.Comment ?? string.Empty);
				this.Add(entry.Created?.ToLocalTime().ToString() ?? string.Empty);
				this.Add(entry.Expires?.ToLocalTime().ToString() ?? string.Empty);
			}
		}
	}
}
