/*
 * Keeps row models by integer id and drops them all whenever the table key changes. Callers pass
 * the current key to Follow before TryGet or Add, so rows built under an older key are never
 * served.
 */
using System;
using System.Collections.Generic;

namespace DefenseManager.Core;

public readonly record struct TableKey(long Config, bool IsChinese, IconIndex Icons);

/// Row models kept across refreshes for as long as the key stays the same.
public sealed class RowCache<TKey, TRow> where TKey : struct, IEquatable<TKey> where TRow : class
{
    private readonly Dictionary<int, TRow> _rows = new();
    private TKey _key;
    /// <summary>
    /// Because of this flag, the first Follow always reports a change, even for a key equal to
    /// default.
    /// </summary>
    private bool _hasKey;

    /// Returns whether the key changed. Cached rows don't outlive a key change.
    public bool Follow(TKey key)
    {
        if (_hasKey && _key.Equals(key))
            return false;
        _rows.Clear();
        _key = key;
        _hasKey = true;
        return true;
    }

    public bool TryGet(int id, out TRow row) => _rows.TryGetValue(id, out row!);

    /// Returns the row for chaining.
    public TRow Add(int id, TRow row)
    {
        _rows[id] = row;
        return row;
    }
}
