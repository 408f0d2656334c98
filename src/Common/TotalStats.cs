using System.Text.Json.Serialization;

namespace TorleLix.Common;
/// <summary>
/// Represents cumulative Dungeon statistics across all runs.
/// </summary>
/// <param name="LegendariesFound">Total Legendary items ever discovered.</param>
/// <param name="AttemptsBestRun">Attempt count of the best run.</param>
/// <param name="EnemiesDefeated">Total number of enemies defeated.</param>
/// <param name="EpicsFound">Total Epic items discovered.</param>
/// <param name="GoldFound">Total gold collected.</param>
public sealed record TotalStats(uint LegendariesFound, uint AttemptsBestRun, uint EnemiesDefeated, uint EpicsFound, ulong GoldFound)
{
    /// <summary>
    /// Parses cumulative Dungeon statistics from the API component array, safely defaulting missing indices to 0.
    /// </summary>
    public static TotalStats Parse(long[] data) => new(
        (uint)(data.Length > 0 ? Math.Max(0, data[0]) : 0),
        (uint)(data.Length > 1 ? Math.Max(0, data[1]) : 0),
        (uint)(data.Length > 2 ? Math.Max(0, data[2]) : 0),
        (uint)(data.Length > 3 ? Math.Max(0, data[3]) : 0),
        (ulong)(data.Length > 4 ? Math.Max(0, data[4]) : 0)
    );
}
