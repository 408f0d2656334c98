namespace TorleLix.Common;

/// <summary>
/// A character that wears equipment: the player, other players and companions.
/// </summary>
public interface IEquippable
{
    Equipment Equipment { get; }
    ClassType Class { get; }
    bool IsCompanion { get; }
    int Level { get; }
    long Luck { get; }
}
