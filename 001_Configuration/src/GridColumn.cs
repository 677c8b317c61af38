/*
 * Ten grid columns numbered 0 to 9, Address first and default.
 */
namespace Configuration;
internal enum GridColumn
{
    Address,
    Port,
    Country,
    Status,
    BlockDate,
    UnblockDate,
    Attempts,
    LastSeen,
    Rule,
    Protocol
}
