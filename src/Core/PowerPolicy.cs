/*
 * Resolves a defense's effective mode from its own setting first, then its type's setting, then
 * the global mode.
 */
namespace DefenseManager.Core;

public sealed record PowerPolicy(PowerSettings Settings, PowerMode Global)
{
    public PowerMode ModeOf(DefenseKey key)
    {
        return Settings.DefenseSetting(key) ?? TypeMode(key.ConfigId);
    }

    public PowerMode TypeMode(int configId)
    {
        return Settings.TypeSetting(configId) ?? Global;
    }
}
