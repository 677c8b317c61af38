/*
 * Finds a log file and polls it once a second for new lines. The file is either named directly in
 * the settings or read from a key=value configuration file. The path is resolved in the
 * constructor through LogFilePath, which may call ConfigFilePath, FindConfigFile and
 * LoadLogFilePath, and a missing or invalid step throws, so construction fails. Poll then loops
 * forever: ReadRecords keeps the new lines that TryMatch accepts, turns them into records with
 * ParseMatch, and the batch is published as Detected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>Reads records from a log file whose location can come from a configuration file.</summary>
internal sealed class ConfigFileSource : LogFileSourceBase
{
    #region [attribute.private]

    /// <summary>Text appended to configuration error messages.</summary>
    private static readonly string DefaultExceptionReason;

    /// <summary>Reader of the log file lines.</summary>
    private readonly LineSource lineSource;

    #endregion

    #region [constructor]

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigFileSource"/> class.
    /// </summary>
    /// <param name="settings">The source settings.</param>
    internal ConfigFileSource(SourceSettings settings) : base(settings)
    {
        // The path is resolved only here, once, so later changes to the settings or the
        // configuration file do not point the reader at another file.
        lineSource = new LineSource(LogFilePath, -1L);
    }

    /// <summary>
    /// Initializes static members of the <see cref="ConfigFileSource"/> class.
    /// </summary>
    static ConfigFileSource()
    {
        DefaultExceptionReason = StringResolver.Get(25574);
    }

    #endregion

    #region [attribute.protected]

    /// <inheritdoc/>
    protected override string SourceName { get { return StringResolver.Get(29876); } }

    #endregion

    #region [attribute.private]

    /// <summary>The log file path.</summary>
    private string LogFilePath
    {
        get
        {
            // With UseConfigFile off, the first entry of Settings.LogFiles is used and the rest
            // are ignored, and an empty list makes First throw InvalidOperationException.
            string result = (Settings.UseConfigFile ? LoadLogFilePath(ConfigFilePath) : Settings.LogFiles.First<string>());
            if (string.IsNullOrEmpty(result) || !File.Exists(result))
            {
                throw new Exception(string.Concat(SourceName, StringResolver.Get(29938), DefaultExceptionReason));
            }

            Logger.Debug(string.Concat(SourceName, StringResolver.Get(29767), result));
            return result;
        }
    }

    /// <summary>The configuration file path.</summary>
    private string ConfigFilePath
    {
        get
        {
            // Auto-location searches the common application data folder. Otherwise the configured
            // path is taken as is, and it still has to exist.
            string result = (Settings.AutoLocateConfig ? FindConfigFile() : Settings.ConfigFile);
            if (string.IsNullOrEmpty(result) || !File.Exists(result))
            {
                throw new Exception(string.Concat(SourceName, StringResolver.Get(29791), DefaultExceptionReason));
            }

            Logger.Debug(string.Concat(SourceName, StringResolver.Get(30142), result));
            return result;
        }
    }

    #endregion

    #region [method.private.static]

    /// <summary>Searches for the configuration file.</summary>
    /// <returns>The configuration file path, or null.</returns>
    private static string FindConfigFile()
    {
        string result = FindConfigFileIn(StringResolver.Get(30093));
        if (!string.IsNullOrEmpty(result)) { return result; }

        // The second name is searched only when the first yields nothing. A duplicate match for
        // the first name throws before the fallback is tried.
        return FindConfigFileIn(StringResolver.Get(30100));
    }

    /// <summary>Searches for a file with the given name below the common application data folder.</summary>
    /// <param name="fileName">The file name.</param>
    /// <returns>The file path, or null.</returns>
    private static string FindConfigFileIn(string fileName)
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringResolver.Get(30111));
        if (!Directory.Exists(path)) { return null; }

        // The search covers every subfolder, and more than one match throws rather than picking
        // one of them.
        string[] files = Directory.GetFiles(path, fileName, System.IO.SearchOption.AllDirectories);
        if ((null == files) || (files.Length == 0)) { return null; }
        if (files.Length > 1)
        {
            throw new Exception(StringResolver.Get(30105));
        }

        return files[0];
    }

    /// <summary>Reads the log file path from a configuration file.</summary>
    /// <param name="fullPath">The configuration full path.</param>
    /// <returns>The log file path.</returns>
    private static string LoadLogFilePath(string fullPath)
    {
        var data = new Dictionary<string, string>();

        int iz = 0;
        string[] lines = File.ReadAllLines(fullPath);
        while (iz < lines.Length)
        {
            string line = lines[iz];
            if (!string.IsNullOrEmpty(line))
            {
                // Lines starting with the resolved prefix are skipped, like empty lines.
                if (!line.StartsWith(StringResolver.Get(30079)))
                {
                    // Only the text up to a second '=' becomes the value. For the line a = "b=c",
                    // the parts are 'a ', ' "b' and 'c"', so the key is a and the value, trimmed
                    // of spaces and then quotes, is b. A line without '=' gives its key an empty
                    // value.
                    string[] parts = line.Split(new char[] { '=' });
                    if ((null != parts) && (parts.Length >= 1))
                    {
                        string key = parts[0].Trim();
                        string val = ((parts.Length > 1) ? parts[1].Trim().Trim(new char[] { '"' }) : string.Empty);
                        // When a key repeats, its first occurrence wins and later ones are
                        // ignored.
                        if (!data.ContainsKey(key))
                        {
                            data.Add(key, val);
                        }
                    }
                }
            }

            ++iz;
        }

        if (data.ContainsKey(StringResolver.Get(29385)))
        {
            // This key is optional and its absence only logs a warning, but if it is present its
            // value must contain the resolved text or loading fails.
            if (!data[StringResolver.Get(29385)].Contains(StringResolver.Get(29404))) { throw new Exception(StringResolver.Get(29401)); }
        }
        else
        {
            Logger.Warn(StringResolver.Get(29208));
        }

        if (data.ContainsKey(StringResolver.Get(29471)))
        {
            // Upper-casing makes the comparison case-insensitive. An empty value is accepted, and
            // any other value has to equal one of the two resolved constants.
            string value = data[StringResolver.Get(29471)].ToUpperInvariant();
            if (!string.IsNullOrEmpty(value))
            {
                if ((StringResolver.Get(29539) != value) &&
                    (StringResolver.Get(29537) != value))
                {
                    throw new Exception(StringResolver.Get(29513));
                }
            }
        }
        else
        {
            Logger.Warn(StringResolver.Get(28917));
        }

        if (data.ContainsKey(StringResolver.Get(28773)))
        {
            string value = data[StringResolver.Get(28773)];
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception(string.Concat(StringResolver.Get(28786), DefaultExceptionReason));
            }

            // A value is returned unchanged if its second character is ':', as in a drive-letter
            // path like C:\logs\app.log, or if it starts with either resolved prefix. Anything
            // else is treated as relative.
            if ((value.Length > 1 && ':' == value[1]) || value.StartsWith(StringResolver.Get(29174)) || value.StartsWith(StringResolver.Get(29170)))
            {
                return value;
            }

            // A relative value needs a non-empty base folder from a second key and is joined to it
            // with Path.Combine. Without that key, or with it empty, loading throws.
            if (data.ContainsKey(StringResolver.Get(26689)))
            {
                string bf = data[StringResolver.Get(26689)];
                if (string.IsNullOrEmpty(bf))
                {
                    throw new Exception(string.Concat(StringResolver.Get(26197), DefaultExceptionReason));
                }

                return Path.Combine(bf, value);
            }
            else
            {
                throw new Exception(string.Concat(StringResolver.Get(26617), DefaultExceptionReason));
            }
        }
        else
        {
            throw new Exception(string.Concat(StringResolver.Get(26479), DefaultExceptionReason));
        }
    }

    #endregion

    #region [method.protected]

    /// <inheritdoc/>
    protected override void Poll()
    {
        // The loop never exits, and Publish is called every second even when no new records were
        // found.
        while (true)
        {
            Publish(Detected, ReadRecords());
            Thread.Sleep(1000);
        }
    }

    #endregion

    #region [method.private]

    /// <summary>Reads the new log lines and parses the matching ones.</summary>
    private BanRecord[] ReadRecords()
    {
        List<BanRecord> result = new List<BanRecord>();

        // Any failure while reading or parsing is logged as a warning, and the records gathered
        // before it are still returned, so a failed pass does not stop polling.
        try
        {
            string[] lines = lineSource.ReadNewLines();
            for (int iz = 0; iz < lines.Length; ++iz)
            {
                string line = lines[iz];
                Match matchResult;
                if (TryMatch(line, out matchResult))
                {
                    result.AddRange(ParseMatch(matchResult));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(string.Format(StringResolver.Get(25270), ex));
        }

        return result.ToArray();
    }

    #endregion
}
