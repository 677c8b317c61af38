/*
 * Maps the integer result codes 0, 1 and 2 to message strings from ResourceStrings.Lookup, handing
 * this table to StringValueMap.
 */
using System.Collections.Generic;

internal sealed class ResultMessages : StringValueMap<int>
{
    public ResultMessages()
        : base(new Dictionary<int, string>
        {
            { 0, ResourceStrings.Lookup(62103) },
            { 1, ResourceStrings.Lookup(64854) },
            { 2, ResourceStrings.Lookup(64844) }
        }, -1, null)
    {
    }
}
