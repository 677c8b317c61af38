/*
 * Categories run from Debug 0 to Fatal 6; Unknown is -1.
 */
namespace Configuration;
public enum LogCategory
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
