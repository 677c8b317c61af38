/*
 * Builds a diagnostic text report, marked up with tags such as <br/>, <h3>, <value> and <error>,
 * covering the host, the running process, stored settings, service states, stored entries and,
 * optionally, event log records. BuildReport is the entry point. It calls each private section
 * builder in a fixed order, and all but one of them sit in their own try/catch, so a failing
 * section leaves an <error> line while the rest still run. Sections read WMI through
 * ManagementObjectSearcher, event logs through EventLogReader with XPath filters, and the current
 * process through reflection. Most literal text comes from StringTable.bj.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;
using System.Xml;
using System.Linq;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;

/// <summary>
/// Declares no fields, so every value is recomputed on each call and nothing is cached between
/// reports.
/// </summary>
internal static class SystemReport
{
	/// <summary>
	/// Appends one trimmed property value from each object a WMI query returns, then a formatted
	/// version line with the major, minor and build numbers, the edited service pack text and
	/// BuildInfo.Channel.
	/// </summary>
	public static string OperatingSystemInfo
	{
		get
		{
			StringBuilder stringBuilder = new StringBuilder();
			try
			{
				using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(StringTable.bj(54442)))
				{
					using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementObjectSearcher.Get().GetEnumerator())
					{
						while (managementObjectEnumerator.MoveNext())
						{
							using (ManagementBaseObject current = managementObjectEnumerator.Current)
							{
								// When the query returns several objects, their values are joined
								// with no separator.
								stringBuilder.Append(current.Properties[StringTable.bj(54502)].Value.ToString().Trim());
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The exception message takes the place of the WMI part, and the version line
				// below is still appended, so this property itself does not throw on a WMI
				// failure.
				stringBuilder.Append(ex.Message);
			}
			stringBuilder.AppendFormat(StringTable.bj(54553), Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.Version.Build, Environment.OSVersion.ServicePack.Replace(StringTable.bj(54614), StringTable.bj(54626)), BuildInfo.Channel);
			return stringBuilder.ToString();
		}
	}

	private static string ReportDirectory
	{
		get
		{
			// Directory.CreateDirectory returns the existing directory when it is already there,
			// so each read ensures the folder exists under the logger's directory before its path
			// is used.
			return Directory.CreateDirectory(Path.Combine(Logger.eq_.FullName, StringTable.bj(54698))).FullName;
		}
	}

	public static string DailyReportPath
	{
		get
		{
			// The file name is formatted from the local year, month and day, so every call on the
			// same calendar day yields the same path.
			return Path.Combine(ReportDirectory, string.Format(StringTable.bj(54779), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day));
		}
	}

	private static string GetEnvironmentInfo()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("OS: {0}\n", OperatingSystemInfo);
		stringBuilder.AppendFormat("CLR: {0}\n", Environment.Version);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Reflects over the public properties of Process for the current process and writes each one
	/// as its name followed by the value inside &lt;value&gt; tags. Long sizes are converted to
	/// megabytes, modules are shown by name and version, threads by count, and the module list is
	/// shown as a filtered list of paths.
	/// </summary>
	private static string GetProcessInfo()
	{
		StringBuilder stringBuilder = new StringBuilder();
		Process currentProcess = Process.GetCurrentProcess();
		PropertyInfo[] properties = currentProcess.GetType().GetProperties();
		for (int i = 0; i < properties.Length; i++)
		{
			try
			{
				// Drops a property when the next one in the reflected array ends with "Size64",
				// which keeps only the 64-bit form. For example, if PagedMemorySize comes directly
				// before PagedMemorySize64, the first is skipped. This depends on the order
				// GetProperties returns.
				if (i + 1 < properties.Length && properties[i + 1].Name.Length > 2 && properties[i + 1].Name.EndsWith("Size64"))
				{
					continue;
				}
				if ("PrivateMemorySize64" == properties[i].Name)
				{
					continue;
				}
				// Any property whose read or conversion throws is dropped by the empty catch below
				// without any trace in the report.
				object value = properties[i].GetValue(currentProcess, null);
				if (value is long)
				{
					long num = (long)value;
					if (properties[i].Name.EndsWith("Size64"))
					{
						// For example, 52428800 bytes divided by 1048576 gives "50" followed by
						// the string-table suffix.
						value = ((float)num / 1048576f).ToString() + StringTable.bj(54126);
					}
				}
				if (value is ProcessModule)
				{
					ProcessModule processModule = (ProcessModule)value;
					value = processModule.ModuleName + StringTable.bj(54172) + processModule.FileVersionInfo.FileVersion + StringTable.bj(54179);
				}
				if (value is ProcessThreadCollection)
				{
					ProcessThreadCollection processThreadCollection = (ProcessThreadCollection)value;
					value = processThreadCollection.Count;
				}
				if (value is ProcessModuleCollection)
				{
					ProcessModuleCollection processModuleCollection = (ProcessModuleCollection)value;
					StringBuilder moduleBuilder = new StringBuilder(StringTable.bj(53272));
					foreach (ProcessModule item in processModuleCollection)
					{
						// The prefix is read from a machine-level environment variable for each
						// module. If the variable is unset, StartsWith receives null and throws,
						// and the catch then drops the whole module list.
						string environmentVariable = Environment.GetEnvironmentVariable(StringTable.bj(53261), EnvironmentVariableTarget.Machine);
						if (!item.FileName.StartsWith(environmentVariable, StringComparison.InvariantCultureIgnoreCase))
						{
							moduleBuilder.AppendFormat(" * {0} ({1})\n", item.FileName, item.FileVersionInfo.FileVersion);
						}
					}
					value = moduleBuilder.ToString().TrimEnd('\r', '\n');
				}
				if (value is ProcessStartInfo)
				{
					// Start info is never written, even when it is non-null.
					continue;
				}
				// Null values and values that format to an empty string are left out.
				if (value != null && !string.IsNullOrEmpty(value.ToString()))
				{
					stringBuilder.AppendFormat("{0}:\n<value>{1}</value>\n", properties[i].Name, value);
				}
			}
			catch
			{
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Writes the processor count, then name and address width for each result of the first WMI
	/// query, then name and address for each result of the second. Nothing here is caught, so a
	/// failure loses the whole section, count included, to BuildReport's catch.
	/// </summary>
	private static string GetProcessorInfo()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("{0} CPUs:", Environment.ProcessorCount);
		using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(StringTable.bj(52779)))
		{
			using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementObjectSearcher.Get().GetEnumerator())
			{
				while (managementObjectEnumerator.MoveNext())
				{
					ManagementBaseObject current = managementObjectEnumerator.Current;
					stringBuilder.Append(string.Format("\n* Name: {0}", current.Properties[StringTable.bj(52834)].Value)).Append(string.Format("\n* AddressWidth: {0}-bit", current.Properties[StringTable.bj(52865)].Value));
				}
			}
		}
		using (ManagementObjectSearcher managementObjectSearcher2 = new ManagementObjectSearcher(StringTable.bj(52924)))
		{
			using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator2 = managementObjectSearcher2.Get().GetEnumerator())
			{
				while (managementObjectEnumerator2.MoveNext())
				{
					ManagementBaseObject current2 = managementObjectEnumerator2.Current;
					// {0:x16} pads the address to 16 lowercase hex digits, so 255 becomes
					// 00000000000000ff.
					stringBuilder.Append(string.Format("\n* Name: {0}\n", current2.Properties[StringTable.bj(52134)].Value)).Append(string.Format("* Address: 0x{0:x16}", current2.Properties[StringTable.bj(52215)].Value));
				}
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Fills five subsections of one builder, each in its own try. A header already appended stays
	/// in place when the read after it throws, and the &lt;error&gt; text follows it.
	/// </summary>
	private static string GetEventLogInfo()
	{
		StringBuilder stringBuilder = new StringBuilder();
		try
		{
			stringBuilder.Append("<b>Errors</b>:\n");
			stringBuilder.Append(ReadLogEvents(StringTable.bj(51215)));
			stringBuilder.Append(ReadSystemEvents());
			stringBuilder.AppendLine();
		}
		catch (Exception ex)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex));
		}
		try
		{
			stringBuilder.Append("<b>Warnings</b>:\n");
			stringBuilder.Append(ReadLogEvents(StringTable.bj(51337)));
			stringBuilder.AppendLine();
		}
		catch (Exception ex2)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex2));
		}
		try
		{
			stringBuilder.AppendFormat(StringTable.bj(51389), ErrorLogger.blb);
			stringBuilder.Append(ReadLogEvents(ErrorLogger.blb));
			stringBuilder.AppendLine();
		}
		catch (Exception ex3)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex3));
		}
		try
		{
			stringBuilder.Append("<b>Event entries in your Windows System log, most recent 300:</b>\n");
			stringBuilder.Append(ReadLogonEvents());
			stringBuilder.AppendLine();
		}
		catch (Exception ex4)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex4));
		}
		try
		{
			stringBuilder.Append("<b>Additional Windows events, most recent 500:</b>\n");
			stringBuilder.Append(ReadRemoteLogons());
			stringBuilder.AppendLine();
		}
		catch (Exception ex5)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex5));
		}
		return stringBuilder.ToString();
	}

	private static string ReadLogEvents(string logName)
	{
		StringBuilder stringBuilder = new StringBuilder();
		string text = "";
		// Only the log named by ErrorLogger.blb gets an extra filter segment, built from three
		// numbers and the log name, between the query prefix and suffix. Other logs use the prefix
		// and suffix alone.
		if (logName == ErrorLogger.blb)
		{
			text = text + string.Format(StringTable.bj(51609), 4) + StringTable.bj(51593) + ErrorLogger.blb + StringTable.bj(51622) + string.Format(StringTable.bj(51618), 2) + string.Format(StringTable.bj(51676), 3);
		}
		using (EventLogReader eventLogReader = new EventLogReader(new EventLogQuery(logName, PathType.LogName, StringTable.bj(51661) + text + StringTable.bj(51696))))
		{
			EventRecord eventRecord;
			while (true)
			{
				eventRecord = eventLogReader.ReadEvent();
				if (eventRecord == null)
				{
					break;
				}
				// Level 4 is the Windows informational level. For those events the first event
				// property, when it is a string, is used instead of the formatted description.
				string text2 = ((eventRecord.Level != 4) ? eventRecord.FormatDescription() : (eventRecord.Properties.FirstOrDefault()?.Value as string));
				if (!string.IsNullOrEmpty(text2))
				{
					// The Contains checks are case-sensitive. In every other log, an event is kept
					// only if its description or its XML holds the lowercase marker. Events from
					// ErrorLogger.blb are kept regardless. An empty description drops the event in
					// every log.
					if (!text2.Contains("rdpguard"))
					{
						if (!eventRecord.ToXml().Contains("rdpguard"))
						{
							if (ErrorLogger.blb != logName)
							{
								continue;
							}
						}
					}
					stringBuilder.AppendFormat("{0} @ {1}: <value>{2}</value>\n", eventRecord.LevelDisplayName, eventRecord.TimeCreated, text2);
				}
			}
		}
		return stringBuilder.ToString();
	}

	private static string ReadSystemEvents()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Levels 1, 2 and 3 are critical, error and warning in the Windows event schema, so
		// informational entries are excluded.
		using (EventLogReader eventLogReader = new EventLogReader(new EventLogQuery("System", PathType.LogName, "*[System[(Level = 1 or Level = 2 or Level = 3)]]")))
		{
			EventRecord eventRecord;
			while (true)
			{
				eventRecord = eventLogReader.ReadEvent();
				if (eventRecord == null)
				{
					break;
				}
				stringBuilder.Append(string.Format("EventID: {0}\nDateTime: {1}\nLevelDisplayName: {2}\nProviderName: {3}\n", new object[4] { eventRecord.Id, eventRecord.TimeCreated, eventRecord.LevelDisplayName, eventRecord.ProviderName }));
				Dictionary<string, string> dictionary = new EventRecordInfo(eventRecord).Fields;
				// With more than three fields, two named keys are read through the dictionary
				// indexer. If either key is absent, this throws and ends the whole Errors
				// subsection in GetEventLogInfo. With three fields or fewer, a fixed string-table
				// text is shown.
				stringBuilder.Append(string.Format("{0} properties:\n<value>{1}\n</value>", dictionary.Count, (dictionary.Count > 3) ? ("Source Name: " + dictionary[StringTable.bj(48144)] + "\nProcess Name: " + dictionary[StringTable.bj(48153)]) : StringTable.bj(46517)));
				stringBuilder.AppendLine();
			}
		}
		return stringBuilder.ToString();
	}

	private static string ReadLogonEvents()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// The log name and the filter both come from the string table. Every matching record is
		// read, with no count limit in this loop.
		using (EventLogReader eventLogReader = new EventLogReader(new EventLogQuery(StringTable.bj(48133), PathType.LogName, StringTable.bj(48136))))
		{
			EventRecord eventRecord;
			while (true)
			{
				eventRecord = eventLogReader.ReadEvent();
				if (eventRecord == null)
				{
					break;
				}
				// A string-table prefix is inserted at the start of each record's LogonEventInfo
				// text, and each record is followed by a line break.
				stringBuilder.Append(new LogonEventInfo(eventRecord).ToString().Insert(0, StringTable.bj(48570)));
				stringBuilder.AppendLine();
			}
		}
		return stringBuilder.ToString();
	}

	private static string ReadRemoteLogons()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Filters on event ID 1149 and writes one line per record from LogonEventInfo's
		// formatting.
		using (EventLogReader eventLogReader = new EventLogReader(new EventLogQuery(StringTable.bj(48551), PathType.LogName, "*[System[(EventID=1149)]]")))
		{
			EventRecord eventRecord;
			while (true)
			{
				eventRecord = eventLogReader.ReadEvent();
				if (eventRecord == null)
				{
					break;
				}
				stringBuilder.Append(string.Format("{0}\n", new LogonEventInfo(eventRecord)));
			}
		}
		return stringBuilder.ToString();
	}

	private static string ListLogFiles()
	{
		FileInfo[] files = Logger.eq_.GetFiles();
		// GetFiles lists only the top-level files of the logger directory. Passing null to
		// string.Join means no separator, so each item carries its own line breaks.
		return string.Join(null, Enumerable.Select(files, (FileInfo fi) => "\nModified: " + fi.FullName + ".ascx@\n"));
	}

	/// <summary>
	/// Serializes the settings to XML and walks the top-level children. Names known to
	/// StatusCatalog are shown by their entry text. Four specific names are decoded from the first
	/// attribute by dedicated parsers. Any other node with attributes shows its raw first
	/// attribute.
	/// </summary>
	private static string GetSettingsInfo()
	{
		SafeXmlDocument xmlDocument = SafeXmlDocument.FromXml(((SettingsBase2)ServiceSettings2.Instance).ToXml());
		StringBuilder stringBuilder = new StringBuilder();
		foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
		{
			// An index of -1 means the name is not in the catalog, and control falls through to
			// the attribute-based branches.
			int num = StatusCatalog.Instance[xmlNode.Name];
			if (num != -1)
			{
				string text = ServiceSettings2.Instance.FindEntry(num).k();
				if (!string.IsNullOrEmpty(text))
				{
					// Trim(';') strips semicolons from both ends, and the " | " separators become
					// <br/>. For example, " a | b;" becomes "a<br/>b". Empty entry text is
					// skipped.
					stringBuilder.AppendFormat("{0}: <value>{1}</value>\n", xmlNode.Name, text.Trim().Trim(';').Replace(" | ", "<br/>"));
				}
				continue;
			}
			// Reads the first attribute before the name checks below run; a child node without
			// attributes yields null here, and the Attributes.Count check in the last branch
			// skips it.
			string value = xmlNode.Attributes.Count > 0 ? xmlNode.Attributes[0].Value : null;
			string text2 = xmlNode.Name;
			if (text2 == StringTable.bj(47798))
			{
				stringBuilder.AppendFormat("{0}: <value>{1}</value>\n", xmlNode.Name, CodeHelper.b(value).c().Trim().Trim(';')
					.Replace(" | ", "<br/>"));
			}
			else if (text2 == StringTable.bj(47806))
			{
				stringBuilder.AppendFormat("{0}: <value>{1}</value>\n", xmlNode.Name, IdSetFilter.FromBase64(value).Describe().Trim().Trim(';')
					.Replace(" | ", "<br/>"));
			}
			else if (text2 == StringTable.bj(47831))
			{
				stringBuilder.AppendFormat("{0}: <value>{1}</value>\n", xmlNode.Name, GeoIpConfig.FromBase64(value).BuildSummary().Trim().Trim(';')
					.Replace(" | ", "<br/>"));
				// This extra note, taken from Journal.j_.m_, is added after this one setting only.
				stringBuilder.Append(string.Format("<note>License server: <value>{0}</value></note>\n", Journal.j_.m_));
			}
			else if (text2 == StringTable.bj(47813))
			{
				stringBuilder.AppendFormat("{0}: <value>{1}</value>\n", xmlNode.Name, ProfileInfo.b(value).c(true).Trim().Trim(';')
					.Replace(" | ", "<br/>"));
			}
			else if (xmlNode.Attributes.Count > 0)
			{
				stringBuilder.AppendFormat("{0} attributes:\n<value>{1}</value>\n", xmlNode.Name, value);
			}
		}
		return stringBuilder.ToString();
	}

	private static string GetServiceStates()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Both service names come from ConfigKeys. ServiceController.Status throws when the
		// service does not exist, and BuildReport's catch turns that into an <error> line.
		stringBuilder.AppendFormat("Remote Desktop Services: {0}\n", new ServiceController(ConfigKeys.PrimaryName).Status);
		stringBuilder.AppendFormat("Remote Access Connection Manager: {0}\n", new ServiceController(ConfigKeys.SecondaryName).Status);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Returns its own text instead of throwing. The Win32Exception catch comes first so the native
	/// error code is reported before the general catch applies.
	/// </summary>
	private static string GetServiceErrors()
	{
		try
		{
			bf castle = bf.a();
			return string.Format("Last service attempt: {0}\n{1}", castle.alg, castle.alh);
		}
		catch (Win32Exception ex)
		{
			return string.Format("Native error code: {0}\nException: {1}", ex.NativeErrorCode, ex);
		}
		catch (Exception ex2)
		{
			return string.Format("<error>An error has occured: {0}</error>", ex2);
		}
	}

	private static string GetVersionInfo()
	{
		return StringTable.bj(48080) + mq.cg_ + StringTable.bj(48064) + mq.ch_ + StringTable.bj(48114);
	}

	private static string ListPolicyEntries()
	{
		HostEntry[] array = PolicyStore.Instance.a();
		// An empty array yields an empty string. Each entry supplies its own indentation and line
		// break.
		return string.Join(null, Enumerable.Select(array, (HostEntry sd) => "      * " + sd.DisplayName + "\n"));
	}

	private static string ListSyncEntries()
	{
		HostEntry[] array = SyncStore.Instance.a();
		// Each range is wrapped between two string-table fragments, with no separator between
		// entries.
		return string.Join(null, Enumerable.Select(array, (HostEntry entry) => StringTable.bj(42668) + entry.Range.ToRangeString() + StringTable.bj(42671)));
	}

	private static string ListDeviceEntries()
	{
		IpAddressRange[] ranges = DeviceValidator.h;
		return string.Join(null, Enumerable.Select(ranges, (IpAddressRange wp) => string.Format(StringTable.bj(42666), wp)));
	}

	private static string GetRecordCount()
	{
		// Reports only the length of RecordHub.t_.u_, not its contents.
		return string.Format("{0} administration allowed IPs (rolled off from RDPGuard as of v4.9.0 due to 50000-byte GPO limit:\n", RecordHub.t_.u_.Length);
	}

	/// <summary>
	/// Assembles all sections in a fixed order. The event-log section and the log-file list are
	/// added only when includeSecurityEvents is true.
	/// </summary>
	public static string BuildReport(bool includeSecurityEvents)
	{
		StringBuilder stringBuilder = new StringBuilder();
		try
		{
			stringBuilder.AppendFormat("<br/><h3>Environment/OS:</h3>\n{0}\n", GetEnvironmentInfo());
		}
		catch (Exception ex)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex));
		}
		try
		{
			stringBuilder.AppendFormat("<br/><h3>Environment Versions:</h3>\n{0}\n", GetProcessInfo());
		}
		catch (Exception ex2)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex2));
		}
		try
		{
			stringBuilder.AppendFormat("<br/><h3>Processors:</h3>\n{0}\n", GetProcessorInfo());
		}
		catch (Exception ex3)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex3));
		}
		try
		{
			stringBuilder.AppendFormat("<br/><h3>RDP Configuration (RDP-Tcp):</h3>\n{0}\n", GetSettingsInfo());
		}
		catch (Exception ex4)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex4));
		}
		try
		{
			// When no URL is cached, a string-table fallback is shown in its place.
			stringBuilder.Append(StringTable.bj(47176) + (PageFetchOperation.CachedUrl ?? StringTable.bj(47215)) + StringTable.bj(47262));
		}
		catch (Exception ex5)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex5));
		}
		try
		{
			stringBuilder.Append("<br/><h3>Services:</h3>\n" + GetServiceStates() + "\n");
		}
		catch (Exception ex6)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex6));
		}
		try
		{
			stringBuilder.Append("<br/><h3>Service Errors:</h3>\n" + GetServiceErrors() + "\n");
		}
		catch (Exception ex7)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex7));
		}
		try
		{
			stringBuilder.AppendFormat("<br/><h3>CoApp:</h3>\n{0}\n", GetVersionInfo());
		}
		catch (Exception ex8)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex8));
		}
		try
		{
			stringBuilder.AppendFormat("<br/><h3>CoApp-installed software:</h3>\n{0}\n", ListPolicyEntries());
		}
		catch (Exception ex9)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex9));
		}
		try
		{
			stringBuilder.AppendFormat("<br/><h3>Non-CoApp installed software:</h3>\n{0}\n", ListSyncEntries());
		}
		catch (Exception ex10)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex10));
		}
		try
		{
			stringBuilder.AppendFormat("<br/><h3>Additional processes (not matching certain filters):</h3>\n{0}\n", ListDeviceEntries());
		}
		catch (Exception ex11)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex11));
		}
		// This section is not wrapped in a try, so an exception from ElementStore.BuildReport
		// propagates to the caller and no report is returned.
		stringBuilder.Append("<br/><h3>RDPGuard settings from registry:</h3>\n" + ElementStore.BuildReport() + "\n");
		try
		{
			stringBuilder.AppendFormat("<br/><h3>Today's log:</h3>\n{0}\n", GetRecordCount());
		}
		catch (Exception ex12)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex12));
		}
		if (includeSecurityEvents)
		{
			try
			{
				stringBuilder.AppendFormat("<br/><h3>Security Events:</h3>\n{0}<br/>\n", GetEventLogInfo());
			}
			catch (Exception ex13)
			{
				stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex13));
			}
			try
			{
				stringBuilder.AppendFormat("<br/><h3>Whitelist dump:</h3>\n{0}\n", ListLogFiles());
			}
			catch (Exception ex14)
			{
				stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex14));
			}
		}
		try
		{
			stringBuilder.Append("<br/><h3>Blacklist:</h3>\n<value>");
			// Each cache entry is written on its own line. If enumeration throws partway through,
			// the lines already appended stay, and the <error> text follows them.
			EnumerableExtensions.ForEach<CacheEntry4>(Logger.es_, (CacheEntry4 entry) => stringBuilder.AppendLine(entry.ToString()));
			stringBuilder.Append("\n");
		}
		catch (Exception ex15)
		{
			stringBuilder.Append(string.Format("<error>An error has occured: {0}</error>", ex15));
		}
		return stringBuilder.ToString();
	}
}
