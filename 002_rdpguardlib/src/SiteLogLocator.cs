/*
 * Chooses a log folder, either one derived from an IIS site found through ServerManager or the
 * first configured host entry, and hands it to a ConfigReader limited to one file pattern. Entries
 * loads the reader's items and keeps those whose title, summary prefix and location match
 * looked-up values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;

/// <summary>Finds the log folder of a web site and reads the matching records from it.</summary>
internal sealed class SiteLogLocator
{
	public SiteLogLocator(FlagSettings settings)
	{
		// Hosts[0] is read only when default hosts are off. FindLogDirectory throws when no site
		// or folder is found, so construction fails in that case.
		String path = settings.UseDefaultHosts ? this.FindLogDirectory() : settings.Hosts[0];
		this.reader = new ConfigReader(path) { IncludePatterns = new String[] { StringTable.Get(46812) } };
	}

	public RecordReader[] Entries
	{
		get
		{
			// Each read of Entries loads the reader's items again.
			return this.Enumerate().ToArray();
		}
	}

	private IEnumerable<RecordReader> Enumerate()
	{
		foreach (RecordReader record in this.reader.LoadItems())
		{
			try
			{
				if (StringTable.Get(45864) != record.Title)
				{
					continue;
				}
				// The summary is upper-cased so that either of the two prefixes matches regardless
				// of case.
				if (!record.Summary.ToUpperInvariant().StartsWith(StringTable.Get(45904)) && !record.Summary.ToUpperInvariant().StartsWith(StringTable.Get(45919)))
				{
					continue;
				}
				if (StringTable.Get(45901) != record.Location)
				{
					continue;
				}
			}
			catch
			{
				Logger.Error(String.Format(StringTable.Get(45903), record));
			}
			yield return record;
		}
	}

	private String FindLogDirectory()
	{
		Site site = FindSite(new ServerManager().Sites);
		if (site == null)
		{
			throw new Exception(StringTable.Get(46938));
		}
		Logger.Info(StringTable.Get(46982) + site.Name);
		// The folder is the site's log directory joined with a looked-up prefix followed by the
		// site ID, with environment variables expanded.
		String directory = Environment.ExpandEnvironmentVariables(Path.Combine(site.LogFile.Directory, StringTable.Get(47015) + site.Id.ToString()));
		if (!Directory.Exists(directory))
		{
			throw new Exception(StringTable.Get(47021) + directory + StringTable.Get(47053));
		}
		Logger.Info(StringTable.Get(47102) + directory);
		return directory;
	}

	private static Site FindSite(SiteCollection sites)
	{
		foreach (Site site in sites)
		{
			foreach (Application application in site.Applications)
			{
				// Sites are checked in collection order. The first one with an application whose
				// upper-cased path equals the looked-up value is returned.
				if (StringTable.Get(46087) == application.Path.ToUpperInvariant())
				{
					return site;
				}
			}
		}
		return null;
	}

	private ConfigReader reader;
}
