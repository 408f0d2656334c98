using System.Text.Json.Serialization;

namespace TorleLix.Common;
/// <summary>
/// Represents per-run Dungeon statistics for the current attempt.
/// </summary>
/// <param name="ItemsFound">Total items discovered in this run.</param>
/// <param name="EpicsFound">Quantity of Epic-tier items found.</param>
/// <param name="KeysFound">Quantity of Dungeon keys found.</param>
/// <param name="SilverFound">Total silver collected.</param>
/// <param name="Attempts">Number of attempts logged for this Dungeon.</param>
public sealed record Stats(uint ItemsFound, uint EpicsFound, uint KeysFound, ulong SilverFound, uint Attempts)
{
    /// <summary>
    /// Parses run statistics from the API component array, safely defaulting missing indices to 0.
    /// </summary>
    public static Stats Parse(long[] data) => new(
        (uint)(data.Length > 0 ? Math.Max(0, data[0]) : 0),
        (uint)(data.Length > 1 ? Math.Max(0, data[1]) : 0),
        (uint)(data.Length > 2 ? Math.Max(0, data[2]) : 0),
        (ulong)(data.Length > 3 ? Math.Max(0, data[3]) : 0),
        (uint)(data.Length > 4 ? Math.Max(0, data[4]) : 0)
    );
}
