using System;
using System.Collections;
using System.Collections.Generic;
namespace DefenseManager.Core
{
    /// <summary>
    /// A list whose contents are read once, on first use rather than at construction.
    /// </summary>
    public sealed class LazyList<T> : IReadOnlyList<T>
    {
        private readonly Func<IReadOnlyList<T>> _read;
        private IReadOnlyList<T>? _items;
        public LazyList(Func<IReadOnlyList<T>> read) => _read = read;
        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        private IReadOnlyList<T> Items => _items ??= _read();
    }
}
