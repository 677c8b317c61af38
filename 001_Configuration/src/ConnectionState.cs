/*
 * Connection states 0 to 4, with Disabled as default and Unknown -1.
 */
namespace Configuration;
public enum ConnectionState
{
    Disabled,
    Enabled,
    Failed,
    Succeeded,
    Pending,
    Unknown = -1
}
