/*
 * Four searchable fields numbered 0 to 3; Protocol is first and default.
 */
namespace Configuration;
internal enum SearchField
{
    Protocol,
    Username,
    IPAddress,
    CountryCode
}
