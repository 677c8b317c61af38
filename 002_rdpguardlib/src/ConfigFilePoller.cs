/*
 * Finds a log file named inside a configuration file, or taken directly from the options, and then
 * polls that file once a second for new lines. Each line that passes this.b is expanded by this.c
 * into entries, and the batch is handed to this.c with this.bo. The config file is either searched
 * for recursively under a CommonApplicationData subfolder or taken from the options. Its key=value
 * lines are checked, and a log path is built from them. That path is resolved in the constructor,
 * so a missing or invalid config fails when the object is built, not during polling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

internal sealed class ConfigFilePoller : PollerBase2
{
    internal ConfigFilePoller(PollerOptions options) : base(options)
    {
        // Reading LogFilePath here runs the whole lookup and validation chain, so any of its
        // exceptions escape the constructor.
        this.azl = new FileLineReader(this.LogFilePath, -1L);
    }
    /// <summary>
    /// Set by the static constructor and appended to most error messages thrown here.
    /// </summary>
    public static string HelpSuffix;
    protected override string ComponentName => ResourceStrings.bj(15871);
    private string LogFilePath
    {
        get
        {
            // Linq First throws when aq_.x is empty, so with aq_.app false at least one path must
            // be supplied.
            string d = this.aq_.app ? ReadLogPathFromConfig(this.ConfigFilePath) : this.aq_.x.First<string>();
            if (string.IsNullOrEmpty(d) || !File.Exists(d))
            {
                throw new Exception(this.ComponentName + ResourceStrings.bj(13189) + HelpSuffix);
            }
            Log.m(this.ComponentName + ResourceStrings.bj(12301) + d);
            return d;
        }
    }
    private string ConfigFilePath
    {
        get
        {
            // With aq_.aj true the file is searched for on disk; otherwise aq_.ak is used as
            // given. Either way it must exist.
            string text = this.aq_.aj ? FindConfigFile() : this.aq_.ak;
            if (string.IsNullOrEmpty(text) || !File.Exists(text))
            {
                throw new Exception(this.ComponentName + ResourceStrings.bj(52200) + HelpSuffix);
            }
            Log.m(this.ComponentName + ResourceStrings.bj(51261) + text);
            return text;
        }
    }

    /// <summary>
    /// Tries two file names in turn and returns the first one found; null if neither exists.
    /// </summary>
    private static string FindConfigFile()
    {
        string result = FindInDataFolder(ResourceStrings.bj(51232));
        if (!string.IsNullOrEmpty(result))
        {
            return result;
        }

        return FindInDataFolder(ResourceStrings.bj(51225));
    }

    private static string FindInDataFolder(string fileName)
    {
        // The search root is a fixed subfolder of the machine-wide application data folder; if it
        // is absent, the lookup quietly yields null.
        string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourceStrings.bj(51222));
        if (!Directory.Exists(text))
        {
            return null;
        }
        // Searches every subdirectory. fileName acts as a GetFiles search pattern, so wildcards in
        // it would match several files.
        string[] files = Directory.GetFiles(text, fileName, SearchOption.AllDirectories);
        if (files == null || files.Length == 0)
        {
            return null;
        }
        // More than one match is an error rather than a choice, so an ambiguous install stops
        // startup instead of picking an arbitrary file.
        if (files.Length > 1)
        {
            throw new Exception(ResourceStrings.bj(51214));
        }
        return files[0];
    }

    /// <summary>
    /// Parses the config as key=value lines and validates two settings. It then returns the log
    /// path, either absolute as written or joined onto a base directory from another key; every
    /// missing or empty required value throws.
    /// </summary>
    private static string ReadLogPathFromConfig(string configPath)
    {
        string[] array = File.ReadAllLines(configPath);
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        for (int i = 0; i < array.Length; i++)
        {
            string text = array[i];
            // Empty lines and lines starting with a fixed prefix are skipped.
            if (!string.IsNullOrEmpty(text) && !text.StartsWith(ResourceStrings.bj(51390)))
            {
                string[] array2 = text.Split('=');
                if (array2 != null && array2.Length >= 1)
                {
                    string text2 = array2[0].Trim();
                    // Only the text between the first and second '=' becomes the value. For
                    // example, a = "b=c" yields key a and value b, because the split gives ["a ",
                    // " \"b", "c\""] and the quote is trimmed.
                    string value = (array2.Length > 1) ? array2[1].Trim().Trim(new char[] { '"' }) : string.Empty;
                    // When a key repeats, the first occurrence wins.
                    if (!dictionary.ContainsKey(text2))
                    {
                        dictionary.Add(text2, value);
                    }
                }
            }
        }
        // If this setting is present, it must contain a required substring; if it is absent, only
        // Log.j is called and parsing continues.
        if (dictionary.ContainsKey(ResourceStrings.bj(51383)))
        {
            if (!dictionary[ResourceStrings.bj(51383)].Contains(ResourceStrings.bj(51368)))
            {
                throw new Exception(ResourceStrings.bj(51359));
            }
        }
        else
        {
            Log.j(ResourceStrings.bj(51419));
        }
        if (dictionary.ContainsKey(ResourceStrings.bj(51568)))
        {
            // Compared upper-cased, so the two accepted values match in any case; an empty value
            // is also accepted.
            string mode = dictionary[ResourceStrings.bj(51568)].ToUpperInvariant();
            if (!string.IsNullOrEmpty(mode) && ResourceStrings.bj(51556) != mode && ResourceStrings.bj(51558) != mode)
            {
                throw new Exception(ResourceStrings.bj(51555));
            }
        }
        else
        {
            Log.j(ResourceStrings.bj(51616));
        }
        if (dictionary.ContainsKey(ResourceStrings.bj(52784)))
        {
            string text3 = dictionary[ResourceStrings.bj(52784)];
            if (string.IsNullOrEmpty(text3))
            {
                throw new Exception(ResourceStrings.bj(52771) + HelpSuffix);
            }
            // A drive letter in the second character or either of two prefixes marks the path as
            // absolute, and it is returned unchanged.
            if (text3[1] == ':' || text3.StartsWith(ResourceStrings.bj(52910)) || text3.StartsWith(ResourceStrings.bj(52904)))
            {
                return text3;
            }
            // If passed path is relative, form absolute
            if (dictionary.ContainsKey(ResourceStrings.bj(56145)))
            {
                string text4 = dictionary[ResourceStrings.bj(56145)];
                if (string.IsNullOrEmpty(text4))
                {
                    throw new Exception(ResourceStrings.bj(56240) + HelpSuffix);
                }
                // For example, a base of D:\x and a path of logs\a.log give D:\x\logs\a.log.
                return Path.Combine(text4, text3);
            }
            throw new Exception(ResourceStrings.bj(55372) + HelpSuffix);
        }
        else
        {
            // Without the path key there is no fallback, so the poller cannot start.
            throw new Exception(ResourceStrings.bj(55506) + HelpSuffix);
        }
    }

    /// <summary>
    /// Never returns; one read-and-forward pass runs every second on the calling thread.
    /// </summary>
    protected override void Poll()
    {
        for (; ; )
        {
            this.c(this.bo, this.ReadEntries());
            Thread.Sleep(1000);
        }
    }

    private ConfigEntry[] ReadEntries()
    {
        List<ConfigEntry> result = new List<ConfigEntry>();
        try
        {
            // this.azl.a returns the lines the reader yields on this pass, and each is tested with
            // this.b.
            string[] array = this.azl.a();
            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                Match match;
                if (this.b(text, out match))
                {
                    result.AddRange(this.c(match));
                }
            }
        }
        catch (Exception ex)
        {
            // On an exception the entries collected before it are still returned, so a partial
            // batch is forwarded rather than none.
            Log.j(string.Format(ResourceStrings.bj(57234), ex));
        }
        return result.ToArray();
    }

    /// <summary>
    /// Runs before any instance exists, so HelpSuffix is already set when the constructor's lookups
    /// throw.
    /// </summary>
    static ConfigFilePoller()
    {
        ConfigFilePoller.HelpSuffix = ResourceStrings.bj(57290);
    }
}
