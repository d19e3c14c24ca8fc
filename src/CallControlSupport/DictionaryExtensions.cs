using System.Collections.Generic;

namespace CallControlSupport;

/// <summary>
/// static custom extension helpers for dictionaries
/// </summary>
static class DictionaryExtensions
{
    /// <summary>
    /// Add contents from a source dictionary,
    /// </summary>
    /// <param name="dst">destination dictionary where elements are added, throwing on existing keys</param>
    /// <param name="src">source dictionary to provide additional key value pairs</param>
    public static void AddRange<T0, T1>
        (this IDictionary<T0, T1> dst, IEnumerable<KeyValuePair<T0, T1>> src)
    {
        // If a key already exists, Add throws partway through, and pairs added before it stay in
        // dst.
        foreach (var e in src)
        {
            dst.Add(e.Key, e.Value);
        }
    }

    /// <summary>
    /// A stored null is returned as is. The fallback is used only when the key is missing.
    /// </summary>
    public static V? GetValueOrDefault<K, V>(this IDictionary<K, V> dictionary, K key, V fallback)
    {
        return dictionary.ContainsKey(key) ? dictionary[key] : fallback;
    }

    /// <summary>
    /// select runs only when the key exists. A missing key returns the fallback without calling it.
    /// </summary>
    public static T? SelectOrDefault<K, V, T>(this IDictionary<K, V> dictionary, K key, System.Func<V, T?> select, T? fallback) 
    {
        return dictionary.TryGetValue(key, out V value) ? select(value) : fallback;
    }
}
