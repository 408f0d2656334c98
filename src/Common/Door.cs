namespace TorleLix.Common;

/// <summary>
/// Represents a dungeon door.
/// </summary>
/// <param name="Typ">The type of the gate.</param>
/// <param name="Trap">If the door is trapped with a trap.</param>
public sealed record Door(DoorType Typ, DoorTrap? Trap)
{
    /// <summary>
    /// Parameterless form gives a door of unknown type with no trap.
    /// </summary>
    public Door() : this(DoorType.Unknown, null)
    {
    }
}
