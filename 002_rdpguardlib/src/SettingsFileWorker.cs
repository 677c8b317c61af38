/*
 * Finds a data file, either directly from settings or through a key=value config file found by
 * settings or by searching under the common application data folder, and re-reads it every second.
 * Each loaded line that the base class matches is turned into BlockEntry items, which go to c
 * together with bg. The path is resolved once in the constructor, so a missing or invalid file
 * makes construction throw with a help hint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;

internal sealed class SettingsFileWorker : SettingsWorkerBase
{
    #region object initialization

    internal SettingsFileWorker(SettingsContext a)
        : base(a)
    {
        // Reading DataFilePath here runs the full lookup and validation chain, so its exceptions
        // surface from the constructor.
        aqm = new FileLoader(DataFilePath);
    }

    #endregion

    #region protected properties

    protected override string DisplayName
    {
        get { return StringTable.bi(11833); }
    }

    #endregion

    #region private properties

    private string DataFilePath
    {
        get
        {
            // When aho is set, the data path comes from the config file; otherwise it is the first
            // element of x.
            string a = am_.aho
                ? ReadDataFilePath(ConfigFilePath)
                : am_.x.First();
            if (string.IsNullOrEmpty(a) || !File.Exists(a))
            {
                throw new Exception(
                    $"{DisplayName}{StringTable.bi(9538)}{HelpSuffix}");
            }
            Logger.l($"{DisplayName}{StringTable.bi(8523)}{a}");
            return a;
        }
    }

    private string ConfigFilePath
    {
        get
        {
            // When aj is set, the config file is searched for; otherwise ak is taken as an
            // explicit path.
            string a = am_.aj
                ? FindConfigFile()
                : am_.ak;
            if (string.IsNullOrEmpty(a) || !File.Exists(a))
            {
                throw new Exception(
                    $"{DisplayName}{StringTable.bi(8221)}{HelpSuffix}");
            }
            Logger.l($"{DisplayName}{StringTable.bi(9073)}{a}");
            return a;
        }
    }

    #endregion

    #region private methods

    private static string FindConfigFile()
    {
        // The second file name is tried only when the first gives no result.
        string a = FindFile(StringTable.bi(9044));
        if (!string.IsNullOrEmpty(a))
        {
            return a;
        }
        return FindFile(
            StringTable.bi(9048));
    }

    private static string FindFile(string a)
    {
        string b = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            StringTable.bi(8938));
        if (!Directory.Exists(b))
        {
            return null;
        }
        // The search is recursive; more than one match throws rather than picking one, and no
        // match or no folder returns null.
        string[] c = Directory.GetFiles(b, a, SearchOption.AllDirectories);
        if (c != null && c.Length > 0)
        {
            if (c.Length > 1)
            {
                throw new Exception(StringTable.bi(8869));
            }
            return c[0];
        }
        return null;
    }

    private static string ReadDataFilePath(string a)
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        // Blank lines and lines starting with the comment marker are skipped. For the others, the
        // text before the first '=' is the key and the text between the first and second '=' is
        // the value, with spaces and quotes trimmed. If a key appears twice, the first value is
        // kept.
        string[] d = File.ReadAllLines(a);
        for (int i = 0; i < d.Length; i++)
        {
            string e = d[i];
            if (!string.IsNullOrEmpty(e))
            {
                if (!e.StartsWith(StringTable.bi(8773)))
                {
                    string[] f = e.Split('=');
                    if (f != null && f.Length >= 1)
                    {
                        string g = f[0].Trim();
                        string h = f.Length > 1 ? f[1].Trim().Trim('"') : string.Empty;
                        if (!values.ContainsKey(g))
                        {
                            values.Add(g, h);
                        }
                    }
                }
            }
        }

        // This key is optional and only logged when absent, but if present its value must contain
        // a required substring.
        if (values.ContainsKey(StringTable.bi(8740)))
        {
            if (!values[StringTable.bi(8740)].Contains(StringTable.bi(56807)))
            {
                throw new Exception(StringTable.bi(56452));
            }
        }
        else
        {
            Logger.j(StringTable.bi(56411));
        }

        if (values.ContainsKey(StringTable.bi(57314)))
        {
            // Once uppercased, a non-empty value must equal one of two table strings; an empty
            // value is accepted.
            string a1 = values[StringTable.bi(57314)].ToUpperInvariant();
            if (!string.IsNullOrEmpty(a1))
            {
                if (StringTable.bi(55889) != a1)
                {
                    if (StringTable.bi(54534) != a1)
                    {
                        throw new Exception(StringTable.bi(54518));
                    }
                }
            }
        }
        else
        {
            Logger.j(StringTable.bi(55096));
        }

        if (values.ContainsKey(StringTable.bi(54912)))
        {
            string b = values[StringTable.bi(54912)];
            if (string.IsNullOrEmpty(b))
            {
                throw new
                    Exception(
                        $"{StringTable.bi(52340)}{HelpSuffix}");
            }
            // A drive-letter colon at index 1 or either of two prefixes counts as a complete path
            // and is returned as is. Any other value is joined to the base directory from a second
            // key, which must be present and non-empty.
            if (':' == b[1]
                || b.StartsWith(StringTable.bi(53218))
                || b.StartsWith(StringTable.bi(53228)))
            {
                return b;
            }
            if (values.ContainsKey(StringTable.bi(53181)))
            {
                string c = values[StringTable.bi(53181)];
                if (string.IsNullOrEmpty(c))
                {
                    throw new
                        Exception(
                            $"{StringTable.bi(53065)}{HelpSuffix}");
                }
                return Path.Combine(c, b);
            }
            throw new
                Exception(
                    $"{StringTable.bi(52957)}{HelpSuffix}");
        }
        // The path key is mandatory; all other checks are optional or only validated when present.
        throw new Exception($"{StringTable.bi(52847)}{HelpSuffix}");
    }

    #endregion

    #region service interval callback interface

    protected override void Run()
    {
        while (true)
        {
            // Entries are read first and sent to c; the sleep follows, so the first pass happens
            // right away.
            this.c(this.bg, this.ReadEntries());
            System.Threading.Thread.Sleep(1000);
        }
    }

    private BlockEntry[] ReadEntries()
    {
        List<BlockEntry> a = new List<BlockEntry>();
        try
        {
            string[] b = aqm.a();
            for (int i = 0; i < b.Length; i++)
            {
                string c = b[i];
                {
                    // Only lines that b accepts produce a Match; c may expand one match into
                    // several entries.
                    if (this.b(c, out Match d))
                    {
                        a.AddRange(this.c(d));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A read or parse failure is logged and the entries gathered before it are still
            // returned, so a partial result may be sent.
            Logger.j(string.Format(StringTable.bi(50584), ex));
        }
        return a.ToArray();
    }

    #endregion

    #region constants

    /// <summary>
    /// Appended to each configuration error so the message carries the same help text.
    /// </summary>
    private static readonly string HelpSuffix = StringTable.bi(50488);

    #endregion
}
