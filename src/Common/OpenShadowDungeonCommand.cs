namespace TorleLix.Common;

/// <summary>
/// Opens a shadow dungeon
/// </summary>
public sealed record OpenShadowDungeonCommand() : Command("PlayerDungeonOpen","1");
