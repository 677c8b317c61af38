/*
 * Provides one shared lookup from the integer codes 0 through 12 to text taken from the string
 * table, built on the StrictLookup base class.
 */
using System;
using System.Collections.Generic;

internal sealed class StatusCatalog : StrictLookup<int> {
    public static StatusCatalog Instance {
        get {
            return instance.Value;
        }
    }
    private StatusCatalog() : base(new Dictionary<int, string> {
        {
            0,
            StringTable.Get(26024)
        },
        {
            1,
            StringTable.Get(24330)
        },
        {
            2,
            StringTable.Get(24389)
        },
        {
            3,
            StringTable.Get(24509)
        },
        {
            4,
            StringTable.Get(24526)
        },
        {
            5,
            StringTable.Get(24563)
        },
        {
            6,
            StringTable.Get(24544)
        },
        {
            7,
            StringTable.Get(23709)
        },
        {
            8,
            StringTable.Get(23682)
        },
        {
            9,
            StringTable.Get(23728)
        },
        {
            10,
            StringTable.Get(23713)
        },
        {
            11,
            StringTable.Get(12411)
        },
        {
            12,
            StringTable.Get(12395)
        }
	}, -1, null) {
    }

    /// <summary>
    /// Lazy with its default thread-safety mode runs the constructor once, on the first read of
    /// Instance, and every later read returns that same object; the private constructor keeps other
    /// code from building more.
    /// </summary>
    private static readonly Lazy<StatusCatalog> instance = new Lazy<StatusCatalog>(() => new StatusCatalog());
}
