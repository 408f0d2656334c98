/*
 * Wraps a zero-based bag slot index; ToString shows it one-based.
 */
using System.Diagnostics.CodeAnalysis;

namespace TorleLix.Common;

public readonly record struct BagPosition(int RawIndex) {
	public override string ToString() {
		return $"bag slot {RawIndex+1}";
	}
}
