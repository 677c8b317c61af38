/*
 * Service states 0 to 4, with Stopped as default; Unknown is -1.
 */
namespace Configuration;
public enum ServiceStatus
{
    Stopped,
    Running,
    Paused,
    Starting,
    Stopping,
    Unknown = -1
}
