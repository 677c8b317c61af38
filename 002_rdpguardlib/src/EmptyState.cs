/*
 * A settings type with type index 11 that has no fields of its own: writing adds nothing to the
 * dictionary, and reading ignores the JSON object.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

internal sealed class EmptyState : SettingsBase
{
    #region Constructor

    public EmptyState()
        : base()
    {
    }

    #endregion
    #region Props

    public override int TypeIndex => 11;

    #endregion
    #region Methods

    protected override void WriteFields(Dictionary<string, object> a)
    {
    }

    protected override void ReadFields(JObject a)
    {
    }

    #endregion
}
