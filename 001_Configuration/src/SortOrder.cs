/*
 * None 0 (the default), Ascending 1, Descending 2, Random 3, Unknown -1.
 */
namespace Configuration;
public enum SortOrder
{
    None,
    Ascending,
    Descending,
    Random,
    Unknown = -1
}
