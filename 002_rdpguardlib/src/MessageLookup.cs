/*
 * Maps the integer codes 0 to 7 to strings from StringTable and maps -1 to "-_-", for the
 * StrictLookup base.
 */
using System.Collections.Generic;

sealed class MessageLookup
    : StrictLookup<int>
{
    /// <summary>
    /// A shared instance, so callers do not each build the dictionary.
    /// </summary>
    public static readonly MessageLookup Default = new MessageLookup();

    /// <summary>
    /// The pair -1, "-_-" appears in the dictionary and is also passed separately to the base
    /// constructor.
    /// </summary>
    public MessageLookup() : base(new Dictionary<int, string>
    {
        { 0, StringTable.bj(46641) },
        { 1, StringTable.bj(46648) },
        { 2, StringTable.bj(46625) },
        { 3, StringTable.bj(46676) },
        { 4, StringTable.bj(46675) },
        { 5, StringTable.bj(46709) },
        { 6, StringTable.bj(46719) },
        { 7, StringTable.bj(46696) },
        { -1, "-_-" }
    }, -1, "-_-") { }
}
