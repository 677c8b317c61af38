using System;
using System.Collections.Generic;

/// <summary>
/// Maps each kind to its display name; kinds not in the table map to Unknown.
/// </summary>
internal sealed class KindNameRegistry : StringValueMap<DefaultTarget>
{
    public static KindNameRegistry Instance
    {
        get
        {
            return lazyInstance.Value;
        }
    }
    private KindNameRegistry() : base(new Dictionary<DefaultTarget, string>
    {
        {
            DefaultTarget.Null,
            ResourceStrings.Lookup(2931)
        },
        {
            DefaultTarget.Blank,
            ResourceStrings.Lookup(2986)
        },
        {
            DefaultTarget.Void,
            ResourceStrings.Lookup(2975)
        },
        {
            DefaultTarget.Text,
            ResourceStrings.Lookup(2953)
        },
        {
            DefaultTarget.Value,
            ResourceStrings.Lookup(3064)
        },
        {
            DefaultTarget.Flag,
            ResourceStrings.Lookup(3053)
        },
        {
            DefaultTarget.Code,
            ResourceStrings.Lookup(3035)
        },
        {
            DefaultTarget.Zero,
            ResourceStrings.Lookup(3130)
        }
    }, DefaultTarget.Unknown, null)
    {
    }
    /// <summary>
    /// The single instance is built on first access, and Lazy makes that creation thread-safe.
    /// </summary>
    private static readonly Lazy<KindNameRegistry> lazyInstance = new Lazy<KindNameRegistry>(() => new KindNameRegistry());
}
