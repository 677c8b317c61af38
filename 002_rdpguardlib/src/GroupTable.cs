/*
 * Maps each Category3 value to the header column names that stand for it. ConfigReader compares
 * header tokens against these names, ignoring case, to find which column holds which category.
 * Describe joins one category's names for ReportException messages.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class GroupTable
{
    /// <summary>
    /// A category may have several alias names. A token matching names in more than one group maps
    /// to the first such group the enumeration yields.
    /// </summary>
    public static readonly Dictionary<Category3, string[]> KnownGroups = new Dictionary<Category3, string[]>
    {
        {
            Category3.i,
            new string[]{StringTable.bj(570)}
        },
        {
            Category3.m,
            new string[]{StringTable.bj(636),StringTable.bj(735),StringTable.bj(705)}
        },
        {
            Category3.e,
            new string[]{StringTable.bj(764),StringTable.bj(791)}
        },
        {
            Category3.l,
            new string[]{StringTable.bj(779)}
        },
        {
            Category3.g,
            new string[]{StringTable.bj(804),StringTable.bj(808)}
        },
        {
            Category3.h,
            new string[]{StringTable.bj(863),StringTable.bj(846),StringTable.bj(883)}
        },
        {
            Category3.d,
            new string[]{StringTable.bj(916)}
        },
        {
            Category3.b,
            new string[]{StringTable.bj(908)}
        },
        {
            Category3.n,
            new string[]{StringTable.bj(905)}
        },
        {
            Category3.f,
            new string[]{StringTable.bj(952),StringTable.bj(941)}
        },
        {
            Category3.a,
            new string[]{StringTable.bj(977)}
        },
        {
            Category3.k,
            new string[]{StringTable.bj(990)}
        },
        {
            Category3.j,
            new string[]{StringTable.bj(966)}
        },
        {
            Category3.o,
            new string[]{StringTable.bj(968)}
        },
        {
            Category3.c,
            new string[]{StringTable.bj(1020)}
        }
    };

    #region Public Class Methods
    public static string Describe(Category3 category)
    {
        // The indexer throws KeyNotFoundException for a category not listed above.
        return string.Join(StringTable.bj(536), GroupTable.KnownGroups[category]);
    }
    #endregion
}
