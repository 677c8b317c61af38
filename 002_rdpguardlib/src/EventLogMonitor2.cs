/*
 * Raises alerts from records in one of two modes, chosen in the constructor. If the first entry of
 * ai_.Hosts is null or empty, a GenericEventMonitor is started with 1035 and each written event
 * record goes to OnRecordWritten. Otherwise a ConfigReader is built over that entry, and Run polls
 * it once a second. Run tests each polled record's lowercased description against keyword checks
 * in a fixed order, and only the first match picks the alert category. An error on one record is
 * logged and the loop moves on, while an error outside that handler ends Run.
 */
using System;
using System.Linq;

internal sealed partial class EventLogMonitor2 : WorkerBase
{
	/// <summary>
	/// Each pair matches only when both strings appear in the description; MatchesKeywordPairs is
	/// the last test in Run's chain.
	/// </summary>
	private static readonly Tuple<string, string>[] KeywordPairs;

	private ConfigReader reader;

	protected override string Name
	{
		get
		{
			return StringTable.bj(9401);
		}
	}

	protected override string Description
	{
		get
		{
			return string.Concat(DisplayName, StringTable.bj(8875), this.reader == null ? StringTable.bj(5977) : this.reader.RootPath);
		}
	}

	internal EventLogMonitor2(SettingsBase settings) : base(settings)
	{
		// In this branch reader stays null, so Description falls back to StringTable text instead
		// of a root path.
		if (string.IsNullOrEmpty(ai_.Hosts[0]))
		{
			new GenericEventMonitor(new int[] { 1035 })
			{
				RecordWritten = new System.EventHandler<System.Diagnostics.Eventing.Reader.EventRecordWrittenEventArgs>(this.OnRecordWritten)
			}.Start2();
			this.bc = false;
			return;
		}
		this.reader = new ConfigReader(ai_.Hosts[0])
		{
			IncludePatterns = new string[]
			{
				StringTable.bj(6058)
			},
			ExcludePatterns = new string[]
			{
				StringTable.bj(6099),
				StringTable.bj(6141)
			}
		};
	}

	protected override void Run()
	{
		try
		{
			while (true)
			{
				// Sleeping before each load means the first poll happens one second after Run
				// starts.
				System.Threading.Thread.Sleep(1000);
				RecordReader[] items = this.reader.LoadItems();
				for (int index = 0; index < items.Length; index++)
				{
					RecordReader item = items[index];
					try
					{
						// The marker step runs in addition to classification, so a marker record
						// can still raise an alert below.
						if (this.StartsWithMarker(item))
						{
							this.ApplyMarker(item);
						}
						Alert alert = new Alert
						{
							ala = item.Address,
							j = this.f(item.Comment)
						};
						// The order of the checks decides the category: a description matching
						// both the first and third keyword goes only to awp.
						if (this.ContainsFirstKeyword(item))
						{
							this.b(awp, alert);
						}
						else if (this.StartsWithSecondKeyword(item))
						{
							this.b(aws, alert);
						}
						else if (this.ContainsThirdKeyword(item))
						{
							this.b(awq, alert);
						}
						else if (this.MatchesKeywordPairs(item))
						{
							this.b(awr, alert);
						}
					} catch (System.Exception ex)
					{
						Logger.j(string.Format(StringTable.bj(5486), DisplayName, item, ex));
					}
				}
			}
		} catch (System.Exception ex)
		{
			Diagnostics2.cd_.a(ex, null);
		}
	}

	private bool StartsWithMarker(RecordReader record)
	{
		return record.Description.ToLowerInvariant().StartsWith(StringTable.bj(4816));
	}

	private void ApplyMarker(RecordReader record)
	{
		// Skips a prefix whose length is that of StringTable.bj(4806), then trims the remainder
		// before passing it on.
		this.e(record.Comment, record.Description.Substring(StringTable.bj(4806).Length).Trim());
	}

	private bool ContainsFirstKeyword(RecordReader record)
	{
		return record.Description.ToLowerInvariant().Contains(StringTable.bj(4809));
	}

	private bool StartsWithSecondKeyword(RecordReader record)
	{
		return record.Description.ToLowerInvariant().StartsWith(StringTable.bj(4887));
	}

	private bool ContainsThirdKeyword(RecordReader record)
	{
		return record.Description.ToLowerInvariant().Contains(StringTable.bj(6693));
	}

	private bool MatchesKeywordPairs(RecordReader record)
	{
		EventLogMonitor2.FilterMatcher matcher = new EventLogMonitor2.FilterMatcher();
		matcher.Record = record;
		// FilterMatcher holds the record so Matches can serve as the predicate, and Any stops at
		// the first pair where both strings are found.
		return System.Linq.Enumerable.Any<Tuple<string, string>>(KeywordPairs, new System.Func<Tuple<string, string>, bool>(matcher.Matches));
	}

	private void OnRecordWritten(object sender, System.Diagnostics.Eventing.Reader.EventRecordWrittenEventArgs args)
	{
		try
		{
			this.a(awp, this.GetAddress(args.EventRecord), "", "", null);
		} catch (System.Exception ex)
		{
			Logger.j(string.Format(StringTable.bj(2600), DisplayName, ex));
			Diagnostics2.cd_.a(ex, null);
		}
	}

	private IpAddressRange GetAddress(System.Diagnostics.Eventing.Reader.EventRecord record)
	{
		// Each failed check returns IpAddressRange.Empty rather than throwing, so the call in
		// OnRecordWritten still runs for non-matching records.
		if (3 != record.Level.Value)
		{
			return IpAddressRange.Empty;
		}
		if (!record.ProviderName.ToUpperInvariant().Contains(StringTable.bj(2657)))
		{
			return IpAddressRange.Empty;
		}
		EventRecordInfo info = new EventRecordInfo(record);
		// At least four fields must be present before the lookups by name below.
		if (info.Fields.Count < 4)
		{
			return IpAddressRange.Empty;
		}
		if (StringTable.bj(2718) != info.Fields[StringTable.bj(2690)])
		{
			return IpAddressRange.Empty;
		}
		return IpAddressRange.Parse(info.Fields[StringTable.bj(2700)]);
	}

	static EventLogMonitor2()
	{
		KeywordPairs = new Tuple<string, string>[]
		{
			new Tuple<string, string>(StringTable.bj(2744), StringTable.bj(2779)),
			new Tuple<string, string>(StringTable.bj(62330), StringTable.bj(2779))
		};
	}

	private sealed class FilterMatcher
	{
		internal RecordReader Record;

		internal bool Matches(Tuple<string, string> pair)
		{
			// Only the description is lowercased, so a pair containing uppercase letters can never
			// match.
			return Record.Description.ToLowerInvariant().Contains(pair.Item1) && Record.Description.ToLowerInvariant().Contains(pair.Item2);
		}
	}
}
