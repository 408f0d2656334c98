/*
 * Stores one value per enum member in a plain array, ordered as Enum.GetValues returns the
 * members, and lets it be read and written by enum key. The static constructor decides once per
 * enum type how a key becomes an array index: by subtracting an offset when the member values are
 * consecutive, otherwise by a linear search of the key list. Enumeration pairs each key with the
 * value in its slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class EnumMap<TEnum, TValue> : IEnumerable<(TEnum Key, TValue Value)> where TEnum : unmanaged, Enum
{
    /// <summary>
    /// Field initializers run after the static constructor, so KEYS is already filled when the
    /// array is sized; the parameterless constructor leaves every slot at default(TValue).
    /// </summary>
    public TValue[] Values { get; } = new TValue[KEYS.Length];

    public EnumMap()
    {
    }

    static EnumMap()
    {
        // int.MinValue is the marker for "not consecutive"; an enum with no members never enters
        // the loop and keeps it.
        OFFSET = int.MinValue;
        KEYS = Enum.GetValues<TEnum>();
        foreach (var (index, key) in KEYS.Index())
        {
            var int_val = key.AsInteger();
            if (index == 0)
            {
                OFFSET = int_val;
                continue;
            }
            // Example: members 3, 4, 5 keep OFFSET at 3, so key 5 maps to index 2; members 0, 2
            // fail at index 1 because 0 + 1 is not 2, and lookups fall back to searching.
            if (OFFSET + index == int_val)
            {
                continue;
            }
            OFFSET = int.MinValue;
            break;
        }
    }

    public EnumMap(TValue defaultValue) : this()
    {
        for (var i = 0; i < Values.Length; i++)
        {
            Values[i] = defaultValue;
        }
    }

    public TValue this[TEnum key]
    {
        get => Values[getIndex(key)];
        set => Values[getIndex(key)] = value;
    }

    public int Length => Values.Length;

    public IEnumerator<(TEnum Key, TValue Value)> GetEnumerator()
    {
        for (var i = 0; i < Values.Length; i++)
        {
            yield return (KEYS[i], Values[i]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Copies slot by slot into a fresh map; reference-type values end up shared between the two
    /// maps.
    /// </summary>
    public EnumMap<TEnum, TValue> Clone()
    {
        var res = new EnumMap<TEnum, TValue>();
        foreach (var key in KEYS)
        {
            res[key] = this[key];
        }
        return res;
    }

    // If enum values are consecutive, index directly instead of searching the key list
    private static readonly int OFFSET;
    private static readonly TEnum[] KEYS;

    /// <summary>
    /// A key that is not a member gives -1 or an index outside the array, so the indexer throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static int getIndex(TEnum key)
    {
        return OFFSET == int.MinValue
            ? Array.FindIndex(KEYS, x => Equals(x, key))
            : key.AsInteger() - OFFSET;
    }
}
