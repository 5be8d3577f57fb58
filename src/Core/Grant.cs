/*
 * Models the three kinds of unlock the mod can give, each reduced to a prefixed key, and derives
 * the tag that records its gift.
 */
namespace DefenseManager.Core;

public abstract record Grant
{
    public const string MarkerPrefix = "DefenseManager_Gave_";

    public abstract string Key { get; }

    /// <summary>
    /// Private, so only the nested records derive; prefixes keep Recipe(313) and CraftUnlock(313)
    /// apart as Recipe_313 and Craft_313.
    /// </summary>
    private Grant()
    {
    }

    /// <summary>
    /// Remembers that this mod gave the entry, so that it may be taken back when the need is gone.
    /// </summary>
    public Tag Marker => new Tag(MarkerPrefix + Key);

    public sealed record Tag(string Name) : Grant
    {
        public override string Key => "Tag_" + Name;
    }

    public sealed record Recipe(int Id) : Grant
    {
        public override string Key => "Recipe_" + Id;
    }

    public sealed record CraftUnlock(int Id) : Grant
    {
        public override string Key => "Craft_" + Id;
    }
}
