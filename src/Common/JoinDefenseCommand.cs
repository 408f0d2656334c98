namespace TorleLix.Common;

/// <summary>
/// Join a current group defense
/// </summary>
public sealed record JoinDefenseCommand() : Command("GroupReadyDefense","");
