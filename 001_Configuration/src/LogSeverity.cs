/*
 * Severities 0 to 8; Verbose is 4, sitting between Warning and Error.
 */
namespace Configuration;
public enum LogSeverity
{
    Debug,
    Info,
    Notice,
    Warning,
    Verbose,
    Error,
    Critical,
    Fatal,
    Alert,
    Unknown = -1
}
