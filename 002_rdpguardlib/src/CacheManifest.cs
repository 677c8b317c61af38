/*
 * Holds a list of jail entries and converts it to and from a versioned JSON document. ToJson
 * refuses to write a list that fails FindError. FromJson parses the text, fills defaults for
 * optional fields, then runs the same check. Validation failures surface as FormatException in
 * both directions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

sealed class CacheManifest
{
    /// <summary>
    /// An empty array passes FindError, so a new manifest serializes as a version 1 document with
    /// no jails.
    /// </summary>
    public CacheEntry2[] Entries = Array.Empty<CacheEntry2>();

    /// <summary>
    /// Returns the first problem found, or null when the whole list is valid. The entry order
    /// decides which message is reported, and a null Entries gets the same message as more than 100
    /// entries.
    /// </summary>
    public string FindError()
    {
        if (Entries == null || Entries.Length > 100)
            return "Maximum 100 Jails are supported";

        // Names and sources compare ignoring case, and sources are trimmed first, so " a" and "A"
        // count as duplicates.
        HashSet<string> uniqueNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> uniqueSources = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        HashSet<int> uniquePorts = new HashSet<int>();
        for (int i = 0; i < Entries.Length; i++)
        {
            CacheEntry2 config = Entries[i];

            if (config == null)
                return "Null Jail entry in config file";

            string err = config.Validate();
            if (err != null)
                return err;

            if (!uniqueNames.Add(config.JailName))
                return "Jail name '{0}' is not unique (ignoring case)";

            if (!uniqueSources.Add(config.Source.Trim()))
                return "Source is not unique";

            // Ports must be unique only among Mode 0 entries, so two entries on port 3389 with
            // Modes 0 and 1 both pass.
            if (config.Mode == 0 && !uniquePorts.Add(config.Port))
                return "Port is not unique";
        }

        return null;
    }

    public void ThrowIfInvalid()
    {
        string err = FindError();
        if (err != null)
            throw new FormatException(err);
    }

    public string ToJson()
    {
        // An invalid manifest throws here instead of producing output.
        ThrowIfInvalid();//save non-erroneous data

        JObject jo = new JObject()
        {
            ["Version"] = 1,
            ["Jails"] = new JArray(Entries.Select(config => new JObject()
            {
                ["JailName"] = config.JailName,
                ["Source"] = config.Source,
                ["Enabled"] = config.Enabled,
                ["Mode"] = config.Mode,
                ["Port"] = config.Port,
                ["HeuristicWindow"] = config.HeuristicWindow,
                ["TotalFailedAttempts"] = config.TotalFailedAttempts,
                ["Threshold"] = config.Threshold,
                ["Whitelist"] = new JArray(config.Whitelist ?? Array.Empty<object>()),
                ["AutoBanLogin"] = config.AutoBanLogin,
                ["BanTimeMinutes"] = config.BanTimeMinutes,
                ["AttemptsGap"] = config.AttemptsGap,
                ["AddrJailHours"] = config.AddrJailHours,
                ["PortJailHours"] = config.PortJailHours
            }))
        };

        // Formatting.None writes compact single-line JSON.
        return jo.ToString(Formatting.None);
    }

    public static CacheManifest FromJson(string json)
    {
        // Null or empty input yields an empty manifest instead of an error.
        if (string.IsNullOrEmpty(json))
            return new CacheManifest();//Default

        JObject jo = JObject.Parse(json);
        JArray jails = jo["Jails"] as JArray;
        int? ver = (int?)jo["Version"];
        // A missing Jails array, or a Version that is absent or not 1, is rejected.
        if (jails == null || ver != 1)
            throw new FormatException("Wrong config file");

        CacheManifest result = new CacheManifest();
        // Casting a missing value to bool or int throws, so JailName, Source, Enabled, Mode and
        // Port must be present. Absent later fields get defaults: AutoBanLogin true, AttemptsGap
        // 10, AddrJailHours 10, PortJailHours 24, other numbers 0, and an empty whitelist.
        result.Entries = jails.Select(jt => new CacheEntry2()
        {
            JailName = (string)jt["JailName"],
            Source = (string)jt["Source"],
            Enabled = (bool)jt["Enabled"],
            Mode = (int)jt["Mode"],
            Port = (int)jt["Port"],
            HeuristicWindow = ((int?)jt["HeuristicWindow"]).GetValueOrDefault(),
            TotalFailedAttempts = ((int?)jt["TotalFailedAttempts"]).GetValueOrDefault(),
            Threshold = ((int?)jt["Threshold"]).GetValueOrDefault(),
            Whitelist = jt["Whitelist"]?.ToObject<string[]>() ?? Array.Empty<string>(),
            AutoBanLogin = ((bool?)jt["AutoBanLogin"]).GetValueOrDefault(true),
            BanTimeMinutes = ((int?)jt["BanTimeMinutes"]).GetValueOrDefault(0),
            AttemptsGap = ((int?)jt["AttemptsGap"]).GetValueOrDefault(10),
            AddrJailHours = ((int?)jt["AddrJailHours"]).GetValueOrDefault(10),
            PortJailHours = ((int?)jt["PortJailHours"]).GetValueOrDefault(24)
        }).ToArray();
        // Loaded data meets the same rules ToJson enforces, so it can be written back unchanged.
        result.ThrowIfInvalid();

        return result;
    }
}
