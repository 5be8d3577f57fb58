/*
 * Holds one save's per-defense and per-type power modes as an immutable value, and every change
 * yields a new instance.
 */
namespace DefenseManager.Core;

public sealed record PowerSettings(
    IReadOnlyDictionary<DefenseKey, PowerMode> Defenses,
    IReadOnlyDictionary<int, PowerMode> Types)
{
    public static readonly PowerSettings None = new(new Dictionary<DefenseKey, PowerMode>(), new Dictionary<int, PowerMode>());

    public PowerMode? DefenseSetting(DefenseKey key)
    {
        return Defenses.TryGetValue(key, out var mode) ? mode : null;
    }

    public PowerMode? TypeSetting(int configId)
    {
        return Types.TryGetValue(configId, out var mode) ? mode : null;
    }

    /// <summary>
    /// A null mode removes the defense's setting so it falls back to its type, and removing an
    /// absent key changes nothing.
    /// </summary>
    public PowerSettings WithDefense(DefenseKey key, PowerMode? mode)
    {
        return this with { Defenses = Changed(Defenses, key, mode) };
    }

    public PowerSettings WithType(int configId, PowerMode? mode)
    {
        return this with { Types = Changed(Types, configId, mode) };
    }

    private static Dictionary<TKey, PowerMode> Changed<TKey>(IReadOnlyDictionary<TKey, PowerMode> settings, TKey key, PowerMode? mode) where TKey : notnull
    {
        // Copying into a fresh dictionary leaves this instance and the shared None untouched.
        var changed = new Dictionary<TKey, PowerMode>();
        foreach (var (existingKey, existingMode) in settings)
            changed[existingKey] = existingMode;
        if (mode is { } setMode)
            changed[key] = setMode;
        else
            changed.Remove(key);
        return changed;
    }
}
