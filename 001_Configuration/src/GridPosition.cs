/*
 * Mutable pair of Row and Column integers; the default is (0, 0).
 */
namespace Configuration;
internal struct GridPosition
{
    public int Row;

    public int Column;
}
