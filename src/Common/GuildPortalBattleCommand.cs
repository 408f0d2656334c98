namespace TorleLix.Common;

/// <summary>
/// Fights the current monster of the guild portal.
/// </summary>
public sealed record class GuildPortalBattleCommand() : Command;
