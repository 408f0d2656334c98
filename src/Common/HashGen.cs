/*
 * Hash helpers: a stable 64-bit hash taken from a string's SHA-256, and an order-sensitive
 * combined hash of a list.
 */
using System.Security.Cryptography;
using System.Text;

namespace TorleLix.Common;

public static class HashGen
{
	public static long GetHashCodeInt64(string input)
	{
		var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(input));

		return BitConverter.ToInt64(hashBytes, 0);
	}

	public static int GetSequenceHashCode <T> ( this IList <T>? sequence )
	{
		if ( sequence == null )
		{
			return 0;
		}

		// A null list gives 0 and an empty one 487.
		return sequence.Aggregate ( 487, ( current, item ) => ( current * 31 ) + item.GetHashCode ( ) );
	}
}
