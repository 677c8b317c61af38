/*
 * Orderings for a block list; the default value, zero, is IPAscending rather than Unsorted.
 */
namespace Configuration;
public enum BlockListSortOrder
{
    IPAscending,
    IPDescending,
    Unsorted,
    BlockDateDescending,
    UnblockDateAscending,
    UnblockDateDescending,
    ProtocolAscending,
    ProtocolDescending
}
