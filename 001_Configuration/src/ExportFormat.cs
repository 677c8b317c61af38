/*
 * Csv is explicitly 1, so zero, the default value, names no member.
 */
namespace Configuration;
public enum ExportFormat
{
    Csv = 1,
    Unknown = -1
}
