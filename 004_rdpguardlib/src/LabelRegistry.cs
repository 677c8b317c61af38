/*
 * Single shared instance, built lazily, that hands LabelMap a dictionary of three LabelKind values
 * to resource strings, with LabelKind.Unknown as a second argument.
 */
using System;
using System.Collections.Generic;

public class LabelRegistry : LabelMap<LabelKind> {
    public static LabelRegistry Instance {
        get {
            return lazyInstance.Value;
        }
    }
    /// <summary>
    /// The constructor is private, so Instance is the only way to get the registry.
    /// </summary>
    private LabelRegistry() : base(new Dictionary<LabelKind, string>() {
        {
            LabelKind.First,
            ResourceStringTable.GetString(25901)
        },
        {
            LabelKind.Second,
            ResourceStringTable.GetString(25877)
        },
        {
            LabelKind.Third,
            ResourceStringTable.GetString(25883)
        }
    }, LabelKind.Unknown) { }
    private static readonly Lazy<LabelRegistry> lazyInstance = new Lazy<LabelRegistry>(() => new LabelRegistry());
}
