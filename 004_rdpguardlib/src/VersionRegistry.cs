using System.Collections.Generic;
using System;

public class VersionRegistry : BidirectionalMap<EditionKind, System.Version>
{
    /// <summary>
    /// Lazy creates the single instance on first access, only once even under concurrent reads.
    /// </summary>
    private static readonly Lazy<VersionRegistry> instance = new Lazy<VersionRegistry>(() => new VersionRegistry());
    public static VersionRegistry Instance
    {
        get
        {
            return instance.Value;
        }
    }
    /// <summary>
    /// Unknown editions resolve to version 0.0.0.
    /// </summary>
    private VersionRegistry() : base
        (
            new Dictionary<EditionKind, System.Version>
            {
                { EditionKind.Primary, new System.Version(1, 0, 0) },
                { EditionKind.Secondary, new System.Version(10, 0, 0) }
            },

            EditionKind.Unknown,
            new System.Version(0, 0, 0)
        )
    { }
}
