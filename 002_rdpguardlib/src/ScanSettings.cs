/*
 * Settings of type index 8, stored in JSON under three looked-up names and summarised in a report
 * whose detail depends on Mode2.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Text;

internal sealed class ScanSettings : SettingsBase
{
	public ScanSettings()
	{
	}

	public override Int32 TypeIndex
	{
		get
		{
			return 8;
		}
	}

	protected override void ReadFields(Newtonsoft.Json.Linq.JObject configuration)
	{
		// Reading always sets Mode to Custom, whatever the stored data says. A missing AccountName
		// value comes back as null.
		this.Mode = ModeKind.Custom;
		this.Mode2 = (OptionKind)(Int32)configuration[nameMode2];
		this.ReportEnabled = (bool)configuration[nameReportEnabled];
		this.AccountName = (String)configuration[nameAccountName];
	}

	protected override void WriteFields(System.Collections.Generic.Dictionary<string, object> configuration)
	{
		configuration.Add(nameMode2, (Int32)this.Mode2);
		configuration.Add(nameReportEnabled, this.ReportEnabled);
		configuration.Add(nameAccountName, this.AccountName);
	}

	protected override void AppendHeader(StringBuilder configurationReport)
	{
		// For undefined, only the mode line is written. For windows, the report flag follows, then
		// the account name only when reporting is off, then the host list only when default hosts
		// are not used. Any other mode adds nothing after the mode line.
		configurationReport.Append(String.Concat(StringTable.Get(61617), OptionKindNames.list[this.Mode2], StringTable.Get(61602)));
		if (OptionKind.undefined == this.Mode2)
		{
			return;
		}
		if (OptionKind.windows == this.Mode2)
		{
			configurationReport.Append(String.Format(StringTable.Get(61613), this.ReportEnabled));
			if (!this.ReportEnabled)
			{
				configurationReport.Append(String.Concat(StringTable.Get(61645), this.AccountName, StringTable.Get(61602)));
			}
			configurationReport.Append(String.Format(StringTable.Get(61682), UseDefaultHosts));
			if (!UseDefaultHosts)
			{
				configurationReport.Append(String.Concat(StringTable.Get(63573), String.Join(StringTable.Get(63580), this.Hosts), StringTable.Get(61602)));
			}
		}
	}

	private readonly static String nameMode2 = StringTable.Get(58751);
	public OptionKind Mode2 = OptionKind.undefined;
	private readonly static String nameReportEnabled = StringTable.Get(54119);
	public bool ReportEnabled = true;
	private readonly static String nameAccountName = StringTable.Get(58766);
	public String AccountName;
}
