/*
 * Settings with type index 2 holding a list of numeric event IDs and an optional list of filter
 * strings. They are written to a dictionary and read back from JSON through the base class hooks,
 * and appended to a header text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal sealed class FilterSettings : SettingsBase
{
    #region Static

    public static readonly int[] DefaultIds =
    {
        18456,
        17832,
        17836,
    };

    #endregion
    #region Constructor

    public FilterSettings()
        : base()
    {
    }

    #endregion
    #region Props

    /// <summary>
    /// This starts as the shared DefaultIds array itself, not a copy, so changing its elements
    /// would change the defaults for every instance.
    /// </summary>
    public int[] Ids = DefaultIds;
    public string[] Filters = new string[0];

    public override int TypeIndex => 2;

    #endregion
    #region Methods

    protected override void WriteFields(Dictionary<string, object> a)
    {
        a.Add(IdsKey, Ids);

        // The filter list is written only when non-empty, which is why ReadFields checks for its
        // key before reading it.
        if (Filters.Any())
        {
            a.Add(FiltersKey, Filters);
        }
    }

    protected override void ReadFields(JObject a)
    {
        Mode = ModeKind.b;
        // Unlike the filters key, the IDs key is read with no presence check, so stored data is
        // expected always to contain it.
        Ids = a[IdsKey].ToObject<int[]>();

        if (a.TryGetValue(FiltersKey, out JToken ipWhitelist))
        {
            Filters = ipWhitelist.ToObject<string[]>();
        }
    }

    protected override void AppendHeader(StringBuilder a)
    {
        a.Append(StringTable.bj(6003) + string.Join(StringTable.bj(6028), Ids) + StringTable.bj(6031));

        // The filters part of the header is left out entirely when the list is empty, mirroring
        // WriteFields.
        if (Filters.Any())
        {
            a.Append(StringTable.bj(6026) + string.Join(StringTable.bj(6028), Filters) + StringTable.bj(6031));
        }
    }

    #endregion
    #region Fields

    private static readonly string IdsKey = StringTable.bj(6096);
    private static readonly string FiltersKey = StringTable.bj(6084);

    #endregion
}
