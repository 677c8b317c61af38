/*
 * A parameterless exception whose message is a fixed string-table entry.
 */
using System;

internal sealed class StoreException2 : Exception
{
    public StoreException2()
    : base(StringTable.bj(53579))
    {}
}
