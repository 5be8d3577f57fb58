/*
 * Holds a 3D position whose squared distance skips the square root, for comparing distances.
 */
namespace DefenseManager.Core;

public readonly record struct Spot(double X, double Y, double Z)
{
    public double DistanceSquaredTo(Spot other)
    {
        var dx = X - other.X;
        var dy = Y - other.Y;
        var dz = Z - other.Z;
        return dx * dx + dy * dy + dz * dz;
    }
}
