/*
 * Gives arrays value equality: they must have the same length and pairwise equal items under the
 * default comparer, and two nulls count as equal.
 */
namespace TorleLix.Common;

public class ArrayComparer<T> : IEqualityComparer<T[]>
{
    public bool Equals(T[]? x, T[]? y)
    {
        if (x == null || y == null)
        {
            return x == null && y == null;
        }

        if (x.Length != y.Length)
        {
            return false;
        }

        var comparer = EqualityComparer<T>.Default;
        for (var i = 0; i < x.Length; i++)
        {
            if (!comparer.Equals(x[i], y[i]))
            {
                return false;
            }
        }

        return true;
    }

    public int GetHashCode(T[] obj)
    {
        // XORs the item hashes, so order is ignored and two equal items cancel out; null items add
        // zero.
        return obj.Aggregate(0, (current, d) => current ^ (d?.GetHashCode() ?? 0));
    }
}
