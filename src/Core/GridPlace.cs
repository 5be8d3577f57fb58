namespace DefenseManager.Core
{
    /// <summary>
    /// Where a square is in the yard, by row and column.
    /// </summary>
    public readonly record struct GridPlace(int Row, int Column);
}
