/*
 * Same names and values as LogCategory: Debug 0 to Fatal 6, Unknown -1.
 */
namespace Configuration;
public enum NotificationLevel
{
    Debug,
    Info,
    Notice,
    Warning,
    Error,
    Critical,
    Fatal,
    Unknown = -1
}
