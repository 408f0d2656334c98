/*
 * Stages of a room, in order from entered to finished.
 */
namespace TorleLix.Common;

public enum RoomStatus
{
    Entered,
    Interacted,
    Special,
    Finished
}
