/*
 * Holds the column index found for each Category3 in a header. Set overwrites any earlier index,
 * and Get returns -1 for categories never set.
 */
using System.Collections.Generic;

internal sealed class IndexTable
{
    private readonly Dictionary<Category3, int> indexes = new Dictionary<Category3, int>();

    #region Internal Methods
    public void Set(Category3 category, int index)
    {
        if (!this.indexes.ContainsKey(category))
        {
            this.indexes.Add(category, 0);
        }

        indexes[category] = index;
    }

    public int Get(Category3 category)
    {
        return !this.indexes.ContainsKey(category) ? -1 : this.indexes[category];
    }
    #endregion
}
