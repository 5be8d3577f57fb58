namespace DefenseManager.Core
{
    /// <summary>
    /// What kind of opening stands on the wall.
    /// </summary>
    public enum WallFeatureKind
    {
        Door,
        Window,
    }
}
