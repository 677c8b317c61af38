using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed class ScheduleSettings : BindingCollection<Node>
{
    private readonly int mode;

    public ScheduleSettings(int mode)
    {
        this.mode = mode;
    }

    public static HelpOption DefaultDefinition
    {
        get
        {
            var option = new HelpOption(ResourceStrings.Lookup(9959), ResourceStrings.Lookup(10016));
            option.Note = string.Concat(new string[] { ResourceStrings.Lookup(10322), 5.ToString(), ResourceStrings.Lookup(10590), 10.ToString(), ResourceStrings.Lookup(10682), string.Join(ResourceStrings.Lookup(10779), TimeUnitTables.DurationNames.Values), ResourceStrings.Lookup(10774) });
            return option;
        }
    }

    public override Binding<Node>[] Bindings
    {
        get
        {
            var bindings = new List<Binding<Node>>
            {
                new Binding<Node> { Key = ResourceStrings.Lookup(11044), Setter = (node, x) => node.Description = x.Trim(), Getter = node => node.Description },
                new Binding<Node> { Key = ResourceStrings.Lookup(11041), Setter = (node, x) => node.Enabled = ParseBool(x), Getter = node => BooleanSelector.Instance[node.Enabled].ToLowerInvariant() },
                new Binding<Node> { Key = ResourceStrings.Lookup(11033), Setter = SetUnitIndex, Getter = node => GetUnitName(node.UnitIndex) },
                new Binding<Node> { Key = new DepthSetting().Name, Setter = (node, x) => node.Hours = ParseHours(x), Getter = node => node.Hours.ToString() + ResourceStrings.Lookup(10326) }
            };

            // The mode decides which keys exist: 0 adds count and duration, 1 adds tags, 2 adds
            // short code, limit, window and retries, and 3 adds the case flag, limit and window.
            switch (this.mode)
            {
                case 0:
                    bindings.AddRange(new[]
                    {
                        new Binding<Node> { Key = new WidthSetting().Name, Setter = (node, x) => node.Count = ParsePositiveInt(x), Getter = node => node.Count.ToString(CultureInfo.InvariantCulture) },
                        new Binding<Node> { Key = new HeightSetting().Name, Setter = (node, x) => node.Duration = ParseMinutes(x), Getter = node => FormatMinutes(node.Duration) }
                    });
                    break;
                case 1:
                    bindings.Add(new Binding<Node> { Key = ResourceStrings.Lookup(11018), Setter = (node, x) => node.Tags = x.Split(',').Select(item => item.Trim()).ToArray(), Getter = node => string.Join(ResourceStrings.Lookup(10320), node.Tags) });
                    break;
                case 2:
                    bindings.Add(new Binding<Node> { Key = ResourceStrings.Lookup(11125), Setter = (node, x) => node.Mode = ConfigCatalog.Lookup<int>(ConfigCatalog.ShortCodeNames, x), Getter = node => ConfigCatalog.ShortCodeNames[node.Mode] });
                    break;
            }

            if (this.mode == 1 || this.mode == 3)
            {
                bindings.Add(new Binding<Node> { Key = ResourceStrings.Lookup(11118), Setter = (node, x) => node.CaseInsensitive = ParseBool(x), Getter = node => BooleanSelector.Instance[node.CaseInsensitive].ToLowerInvariant() });
            }

            if (this.mode == 2 || this.mode == 3)
            {
                bindings.AddRange(new[]
                {
                    new Binding<Node> { Key = ResourceStrings.Lookup(11106), Setter = (node, x) => node.Limit = ParsePositiveInt(x), Getter = node => node.Limit.ToString(CultureInfo.InvariantCulture) },
                    new Binding<Node> { Key = ResourceStrings.Lookup(11091), Setter = (node, x) => node.Window = ParseMinutes(x), Getter = node => FormatMinutes(node.Window) }
                });
            }

            if (this.mode == 2)
            {
                bindings.Add(new Binding<Node> { Key = ResourceStrings.Lookup(11198), Setter = (node, x) => node.Retries = ParsePositiveInt(x), Getter = node => node.Retries.ToString(CultureInfo.InvariantCulture) });
            }

            return bindings.ToArray();
        }
    }

    /// <summary>
    /// Validate only checks that the required keys are present; their values are checked later by
    /// the setters.
    /// </summary>
    public void Validate(Dictionary<string, string> kvp)
    {
        if (!kvp.ContainsKey(ResourceStrings.Lookup(11555)))
            throw new ArgumentException(ResourceStrings.Lookup(11600));
        if (this.mode == 0)
        {
            if (!kvp.ContainsKey(ResourceStrings.Lookup(11707)))
                throw new ArgumentException(ResourceStrings.Lookup(11692));
        }
        if (this.mode == 1)
        {
            if (!kvp.ContainsKey(ResourceStrings.Lookup(11667)))
                throw new ArgumentException(ResourceStrings.Lookup(11653));
        }
    }

    public void Apply(Node node, Dictionary<string, string> kvp)
    {
        // Unknown keys are rejected before any setter runs, so a bad key leaves the node
        // unchanged.
        BindingParser.ValidateKeys(kvp, this.Bindings.Select(x => x.Key));
        foreach (var binding in this.BindFromDictionary(kvp))
        {
            binding.Setter(node, binding.Value);
        }
        if (this.mode == 1)
        {
            // Duplicates are removed only after every setter has run, so the case rule applies
            // whichever of the two keys came first in the input.
            node.Tags = node.Tags.Distinct(node.CaseInsensitive ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal).ToArray();
        }
    }

    public static string GetUnitName(int v)
    {
        // -1 is the value ParseUnitIndex returns for the special word, so it is mapped back to
        // that word and not used as an index.
        return v != -1 ? TimeUnitTables.DurationNames[v] : ResourceStrings.Lookup(11812);
    }

    public static string FormatMinutes(int v)
    {
        // Whole hours are shown in hours and anything else in minutes: 120 is shown as "2" plus
        // the hour suffix, and 90 stays as 90 minutes.
        return v % 60 != 0 ? v.ToString() + ResourceStrings.Lookup(11896) : (v / 60).ToString() + ResourceStrings.Lookup(11898);
    }

    private static int ParseUnitIndex(string v, int mode)
    {
        // Mode 0 can't take this value, so there a unit must be chosen from DurationNames.
        if (v == ResourceStrings.Lookup(11889) && mode != 0)
        {
            return -1;
        }

        return ConfigCatalog.Lookup<int>(TimeUnitTables.DurationNames, v);
    }

    private static bool ParseBool(string v)
    {
        // Either spelling is accepted in any case; anything else throws before the selector is
        // asked.
        if (!v.Equals(BooleanSelector.Instance[true], StringComparison.OrdinalIgnoreCase) && !v.Equals(BooleanSelector.Instance[false], StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(ResourceStrings.Lookup(14531));
        }

        return BooleanSelector.Instance[v];
    }

    private static int ParsePositiveInt(string p)
    {
        if (!int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out int value) || value < 1)
        {
            throw new FormatException(ResourceStrings.Lookup(14847));
        }

        return value;
    }

    private static int ParseMinutes(string v)
    {
        // At least one digit and one unit letter are needed; an empty or one-character value fails
        // here, before the Substring call.
        if (v.Length < 2)
        {
            throw new FormatException(ResourceStrings.Lookup(14808));
        }

        // The text before the final character must be a whole number of at least 1, with no sign,
        // spaces or separators, so "0m" and "+5h" are both rejected.
        int number = ParsePositiveInt(v.Substring(0, v.Length - 1));
        char unit = char.ToLowerInvariant(v.Last());
        long minutes;
        if (unit == 'h')
        {
            // The multiplication is done in long, so a large hour count can't overflow int before
            // the range check; "3h" gives 180 minutes.
            minutes = number * 60L;
        }
        else if (unit == 'm')
        {
            minutes = number;
        }
        else
        {
            throw new FormatException(ResourceStrings.Lookup(14808));
        }

        // This check runs before the cast, so the cast to int below never sees a value above
        // Node.MaxDuration.
        if (minutes > Node.MaxDuration)
        {
            throw new FormatException(ResourceStrings.Lookup(14882) + 999.ToString() + ResourceStrings.Lookup(14973));
        }

        return (int)minutes;
    }

    private static int ParseHours(string v)
    {
        // Only an hour suffix is accepted, in either case; "12h" and "12H" both give 12.
        if (v.Length < 2 || char.ToLowerInvariant(v.Last()) != 'h')
        {
            throw new FormatException(ResourceStrings.Lookup(15003));
        }

        return ParsePositiveInt(v.Substring(0, v.Length - 1));
    }

    private void SetUnitIndex(Node node, string v)
    {
        node.UnitIndex = ParseUnitIndex(v, this.mode);
    }
}
