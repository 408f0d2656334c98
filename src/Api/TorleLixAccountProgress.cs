/*
 * Carries one account's counters for the progress mail, serialized under the names given by the
 * attributes. When a value is not set, Identifier defaults to an empty string and each counter to
 * zero.
 */
using System.Text.Json.Serialization;

namespace TorleLix.Api;

/// <summary>One account's gains since the baseline day.</summary>
public sealed class TorleLixAccountProgress
{
    [JsonPropertyName("identifier")]
    public string Identifier { get; set; } = "";

    /// <summary>
    /// Xp is a long, so it can hold values beyond the int range used by the level counters.
    /// </summary>
    [JsonPropertyName("xp")]
    public long Xp { get; set; }

    [JsonPropertyName("levelGained")]
    public int LevelGained { get; set; }

    [JsonPropertyName("attributeLevelBought")]
    public long AttributeLevelBought { get; set; }

    [JsonPropertyName("honorGained")]
    public long HonorGained { get; set; }

    [JsonPropertyName("dungeonLevelFinished")]
    public int DungeonLevelFinished { get; set; }

    [JsonPropertyName("fortressHonorGained")]
    public int FortressHonorGained { get; set; }

    [JsonPropertyName("petLevelGained")]
    public int PetLevelGained { get; set; }
}
