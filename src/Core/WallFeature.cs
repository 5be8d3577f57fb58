namespace DefenseManager.Core
{
    /// <summary>
    /// Something on the wall itself, of some kind, at a position along X.
    /// </summary>
    public sealed record WallFeature(WallFeatureKind Kind, double X);
}
