/*
 * Uses the WorldBossOpenChest command name with argument "0", unlike the daily chests' "1".
 */
namespace TorleLix.Common;

public sealed record WorldBossCollectBattleRewardsCommand() : Command("WorldBossOpenChest", "0");
