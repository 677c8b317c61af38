using System;
using _ = StringTable;

internal sealed class MessageCatalog : StrictLookup<int> {

    /// <summary>
    /// Lazy builds the single shared table on first use, and its default mode is thread-safe, so
    /// concurrent callers get the same instance.
    /// </summary>
    private static readonly Lazy<MessageCatalog> lazyInstance
        = new Lazy<MessageCatalog>(() => new MessageCatalog());

    internal static MessageCatalog Instance => lazyInstance.Value;

    /// <summary>
    /// Each code is a dictionary key, so adding a duplicate code throws while the table is built,
    /// on first access to Instance.
    /// </summary>
    private MessageCatalog() : base(
        new System.Collections.Generic.Dictionary<int, string> {
            {
                13805,
                _.Get(27712)
            }, {
                13801,
                _.Get(27859)
            }, {
                13868,
                _.Get(27875)
            }, {
                13825,
                _.Get(27931)
            }, {
                13999,
                _.Get(27424)
            }, {
                13824,
                _.Get(27463)
            }, {
                13843,
                _.Get(27510)
            }, {
                13846,
                _.Get(27503)
            }, {
                13880,
                _.Get(27527)
            }, {
                13822,
                _.Get(26672)
            }, {
                1225,
                _.Get(23825)
            },
        }, -1, null) {}
}
