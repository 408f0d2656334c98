/*
 * Passes PlayerDungeonOpen with an empty argument; the shadow dungeon variant sends "1".
 */
namespace TorleLix.Common;

public sealed record OpenDungeonCommand() : Command("PlayerDungeonOpen","");
