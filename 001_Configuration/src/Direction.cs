/*
 * Inbound is 0 and the default, Outbound is 1, Unknown is -1.
 */
namespace Configuration;
public enum Direction
{
    Inbound,
    Outbound,
    Unknown = -1
}
