using System;
using System.Linq;

namespace Configuration
{
    /// <summary>
    ///     Event arguments class that associates a list of <see cref="NoticeDetail" />s to an event
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    internal sealed class ItemsEventArgs : EventArgs
    {
        /// <summary>
        /// Items is a public field and can be reassigned or left null; ToText enumerates it
        /// directly, so a null array throws there.
        /// </summary>
        public NoticeDetail[] Items;

        public ItemsEventArgs(NoticeDetail[] items)
        {
            Items = items;
        }

        public ItemsEventArgs(NoticeDetail item) : this(new[] { item })
        {
        }

        public string ToText()
        {
            return StringDecoder.dna(474) + string.Join(null, Items.Select(item => item.cy())) + StringDecoder.dna(11794);
        }

        /// <summary>
        ///     Creates an instance from XML.
        /// </summary>
        /// <param name="xml">The xml.</param>
        public static ItemsEventArgs FromXml(string xml)
        {
            var rc = SafeXmlDocument.FromXml(xml);

            // Every root node becomes one item, in document order; the result is the same shape
            // ToText writes around the joined items.
            return new ItemsEventArgs(rc.RootNodes.Select(node => NoticeDetail.cz(node.OuterXml)).ToArray());
        }
    }
}
