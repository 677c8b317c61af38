/*
 * Settings of type index 0 that hold an enabled flag and a title, with one default port. The
 * values are written to and read from JSON, and Describe summarises them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Text;

internal sealed class ServiceSettings : SettingsBase
{
	public ServiceSettings() : base()
	{
	}

	public override Int32 TypeIndex
	{
		get
		{
			return 0;
		}
	}

	public override UInt16[] DefaultPorts
	{
		get
		{
			return new UInt16[] { ResourceKeys.DefaultPort };
		}
	}

	public Boolean Enabled
	{
		get
		{
			// Until a value is set, Enabled is the negation of OsVersion.IsWindows8OrGreater. Once
			// set, the stored value wins.
			return this.enabled.GetValueOrDefault(!OsVersion.IsWindows8OrGreater);
		}
		set
		{
			this.enabled = new Nullable<Boolean>(value);
		}
	}

	protected override void ReadFields(Newtonsoft.Json.Linq.JObject configuration)
	{
		// A missing enabled value makes the Boolean cast throw instead of falling back to the OS
		// default.
		this.Enabled = (Boolean)configuration[nameEnabled];
		this.Title = (String)configuration[nameTitle] ?? String.Empty;
	}

	protected override void WriteFields(Dictionary<String, Object> configuration)
	{
		configuration.Add(nameEnabled, this.Enabled);
		configuration.Add(nameTitle, this.Title);
	}

	public override String Describe()
	{
		// Returns null when the base IsEnabled is false, which is separate from Enabled. Otherwise
		// the report holds the title with one substring replaced and the Enabled flag, plus the
		// base details only when Enabled is true.
		if (!IsEnabled)
		{
			return null;
		}
		StringBuilder configurationReport = new StringBuilder(String.Format(StringTable.Get(93), IsEnabled));
		// Title is never null here; it starts empty and a missing JSON value reads as empty.
		if (this.Title.Length > 0)
		{
			configurationReport.Append(StringTable.Get(76) + this.Title.Replace(StringTable.Get(106), StringTable.Get(149)) + StringTable.Get(146));
		}
		configurationReport.Append(String.Format(StringTable.Get(157), this.Enabled));
		if (!this.Enabled)
		{
			return configurationReport.ToString();
		}
		this.AppendDetails(configurationReport);
		return configurationReport.ToString();
	}

	private Nullable<Boolean> enabled;
	public String Title = String.Empty;
	private readonly static String nameEnabled = StringTable.Get(188);
	private readonly static String nameTitle = StringTable.Get(184);
}
