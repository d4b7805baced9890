// Stands in for the Godot engine's C# collections (Godot.Collections): Array, Array<T>, Dictionary and
// Dictionary<TKey, TValue>, holding Variants; the typed ones are views over an untyped one, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Godot.Collections
{
    internal interface IGenericGodotArray { Array Untyped { get; } }
    internal interface IGenericGodotDictionary { Dictionary Untyped { get; } }

    internal sealed class VariantKeyComparer : IEqualityComparer<Variant>
    {
        public static readonly VariantKeyComparer Instance = new();
        public bool Equals(Variant a, Variant b) => a.SameAs(b);
        public int GetHashCode(Variant v) => v.Hash();
        public static Variant Key(Variant v) => v.VariantType == Variant.Type.StringName ? v.ToString() : v;
    }

    public sealed class Array : IList<Variant>, IReadOnlyList<Variant>
    {
        private readonly List<Variant> _items;
        public Array() { _items = new(); }
        public Array(IEnumerable<Variant> collection) { _items = new(collection ?? throw new ArgumentNullException(nameof(collection))); }
        public Array(Variant[] array) : this((IEnumerable<Variant>)array) { }

        public Variant this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Count => _items.Count;
        /// <summary>
        /// IsReadOnly is fixed at false in this stub, unlike Godot, where MakeReadOnly turns it
        /// true and later writes fail.
        /// </summary>
        public bool IsReadOnly => false;
        public void Add(Variant item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public bool Contains(Variant item) => _items.Any(i => i.SameAs(item));
        public int IndexOf(Variant item) => _items.FindIndex(i => i.SameAs(item));
        public void Insert(int index, Variant item) => _items.Insert(index, item);
        public bool Remove(Variant item) { int i = IndexOf(item); if (i < 0) return false; _items.RemoveAt(i); return true; }
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void CopyTo(Variant[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<Variant> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => Json.Stringify(this);
    }

    public sealed class Array<[MustBeVariant] T> : IList<T>, IReadOnlyList<T>, IGenericGodotArray
    {
        private readonly Array _a;
        Array IGenericGodotArray.Untyped => _a;
        public Array() { _a = new Array(); }
        /// <summary>
        /// A null collection fails here with a NullReferenceException from the foreach, where
        /// Godot's constructor throws ArgumentNullException first.
        /// </summary>
        public Array(IEnumerable<T> collection) : this() { foreach (var i in collection) Add(i); }
        public Array(Array array) { _a = array ?? throw new ArgumentNullException(nameof(array)); }

        private static Variant V(T item) => Variant.From(item);
        public T this[int index] { get => _a[index].As<T>(); set => _a[index] = V(value); }
        public int Count => _a.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => _a.Add(V(item));
        public void Clear() => _a.Clear();
        public bool Contains(T item) => _a.Contains(V(item));
        public int IndexOf(T item) => _a.IndexOf(V(item));
        public void Insert(int index, T item) => _a.Insert(index, V(item));
        public bool Remove(T item) => _a.Remove(V(item));
        public void RemoveAt(int index) => _a.RemoveAt(index);
        public void CopyTo(T[] array, int arrayIndex) { foreach (var i in this) array[arrayIndex++] = i; }
        public IEnumerator<T> GetEnumerator() => _a.Select(v => v.As<T>()).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => _a.ToString();
    }

    /// <summary>Keeps its keys in the order they were added, as the engine's dictionary does.</summary>
    public sealed class Dictionary : IDictionary<Variant, Variant>, IReadOnlyDictionary<Variant, Variant>
    {
        private readonly List<Variant> _order = new();
        private readonly System.Collections.Generic.Dictionary<Variant, Variant> _map = new(VariantKeyComparer.Instance);

        public Dictionary() { }

        public Variant this[Variant key]
        {
            get => _map.TryGetValue(VariantKeyComparer.Key(key), out var v) ? v : throw new KeyNotFoundException($"The key '{key}' is not present in the dictionary.");
            set { key = VariantKeyComparer.Key(key); if (!_map.ContainsKey(key)) _order.Add(key); _map[key] = value; }
        }
        public ICollection<Variant> Keys => _order.ToList();
        public ICollection<Variant> Values => _order.Select(k => _map[k]).ToList();
        IEnumerable<Variant> IReadOnlyDictionary<Variant, Variant>.Keys => Keys;
        IEnumerable<Variant> IReadOnlyDictionary<Variant, Variant>.Values => Values;
        public int Count => _order.Count;
        public bool IsReadOnly => false;
        public void Add(Variant key, Variant value)
        {
            key = VariantKeyComparer.Key(key);
            if (_map.ContainsKey(key)) throw new ArgumentException("An element with the same key already exists.", nameof(key));
            this[key] = value;
        }
        public void Add(KeyValuePair<Variant, Variant> item) => Add(item.Key, item.Value);
        public bool ContainsKey(Variant key) => _map.ContainsKey(VariantKeyComparer.Key(key));
        public bool TryGetValue(Variant key, out Variant value) => _map.TryGetValue(VariantKeyComparer.Key(key), out value);
        public bool Remove(Variant key) { key = VariantKeyComparer.Key(key); if (!_map.Remove(key)) return false; _order.RemoveAll(k => k.SameAs(key)); return true; }
        /// <summary>
        /// The pair's value is ignored here, so any pair whose key is present removes that entry,
        /// while Godot removes it only when the stored value also equals the pair's value.
        /// </summary>
        public bool Remove(KeyValuePair<Variant, Variant> item) => Remove(item.Key);
        /// <summary>
        /// This checks only the key, where Godot also compares the stored value with the pair's
        /// value.
        /// </summary>
        public bool Contains(KeyValuePair<Variant, Variant> item) => ContainsKey(item.Key);
        public void Clear() { _order.Clear(); _map.Clear(); }
        public void CopyTo(KeyValuePair<Variant, Variant>[] array, int arrayIndex) { foreach (var kv in this) array[arrayIndex++] = kv; }
        public IEnumerator<KeyValuePair<Variant, Variant>> GetEnumerator() => _order.Select(k => new KeyValuePair<Variant, Variant>(k, _map[k])).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => Json.Stringify(this);
    }

    public sealed class Dictionary<[MustBeVariant] TKey, [MustBeVariant] TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, IGenericGodotDictionary
    {
        private readonly Dictionary _d;
        Dictionary IGenericGodotDictionary.Untyped => _d;
        public Dictionary() { _d = new Dictionary(); }
        public Dictionary(Dictionary dictionary) { _d = dictionary ?? throw new ArgumentNullException(nameof(dictionary)); }
        /// <summary>
        /// A null dictionary throws NullReferenceException here, not the ArgumentNullException that
        /// Godot's constructor gives.
        /// </summary>
        public Dictionary(IDictionary<TKey, TValue> dictionary) : this() { foreach (var kv in dictionary) Add(kv.Key, kv.Value); }

        private static Variant K(TKey key) => Variant.From(key);
        public TValue this[TKey key] { get => _d[K(key)].As<TValue>(); set => _d[K(key)] = Variant.From(value); }
        public ICollection<TKey> Keys => _d.Keys.Select(k => k.As<TKey>()).ToList();
        public ICollection<TValue> Values => _d.Values.Select(v => v.As<TValue>()).ToList();
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;
        public int Count => _d.Count;
        public bool IsReadOnly => false;
        public void Add(TKey key, TValue value) => _d.Add(K(key), Variant.From(value));
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool ContainsKey(TKey key) => _d.ContainsKey(K(key));
        public bool TryGetValue(TKey key, out TValue value)
        {
            bool found = _d.TryGetValue(K(key), out var v);
            value = found ? v.As<TValue>() : default;
            return found;
        }
        public bool Remove(TKey key) => _d.Remove(K(key));
        /// <summary>
        /// This passes only the key to the untyped Dictionary, so the pair's value is ignored here
        /// too, unlike Godot.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Remove(item.Key);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ContainsKey(item.Key);
        public void Clear() => _d.Clear();
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { foreach (var kv in this) array[arrayIndex++] = kv; }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() =>
            _d.Select(kv => new KeyValuePair<TKey, TValue>(kv.Key.As<TKey>(), kv.Value.As<TValue>())).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static implicit operator Variant(Dictionary<TKey, TValue> from) => Variant.From(from);
        public override string ToString() => _d.ToString();
    }
}

namespace Godot
{
    [AttributeUsage(AttributeTargets.GenericParameter)] public sealed class MustBeVariantAttribute : Attribute { }
}
