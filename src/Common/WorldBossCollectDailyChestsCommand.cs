/*
 * Same command name as the battle rewards record, differing only by argument "1".
 */
namespace TorleLix.Common;

public sealed record WorldBossCollectDailyChestsCommand() : Command("WorldBossOpenChest", "1");
