namespace DefenseManager.Core
{
    /// <summary>
    /// What the game says about a square of the yard that towers stand on.
    /// </summary>
    public sealed record YardSquare(string Name, int Row, double X, double Z, bool IsOwned, int Price);
}
