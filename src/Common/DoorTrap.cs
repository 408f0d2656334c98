namespace TorleLix.Common;

/// <summary>
/// Trap on a door by server code; 0 means none. The code does not name the traps.
/// </summary>
public enum DoorTrap
{
    None = 0,
    Trap1 = 1,
    Trap2 = 2,
    Trap3 = 3
}
