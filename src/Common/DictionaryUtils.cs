/*
 * Static helpers that compare two dictionaries by content and add a dictionary's content to a
 * HashCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;


public class DictionaryUtils 
{
    /// <summary>
    /// Two nulls count as equal. Otherwise, counts must match and each key of a must be in b with a
    /// value equal by the default comparer, so the key sets match too.
    /// </summary>
    public static bool DictionaryEquals<TKey, TVal>(Dictionary<TKey, TVal>? a, Dictionary<TKey, TVal>? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a == null || b == null || a.Count != b.Count)
            return false;

        foreach (KeyValuePair<TKey, TVal> kv in a)
        {
            if (b.TryGetValue(kv.Key, out TVal? value2))
            {
                if (EqualityComparer<TVal>.Default.Equals(value2, kv.Value))
                {
                    continue;
                }

                return false;
            }

            return false;
        }
        return true;
    }

    public static void AddDictionaryToHash<TKey, TVal>(Dictionary<TKey, TVal>? dict, ref HashCode hash)
    {
        if (dict is null) return;
        // Entries are sorted by key so the hash does not depend on insertion order. A null
        // dictionary adds nothing.
        foreach (KeyValuePair<TKey, TVal> kv in dict.OrderBy(kv => kv.Key)) {
            hash.Add(kv.Key);
            hash.Add(kv.Value);
        }
    }
}
