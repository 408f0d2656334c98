namespace TorleLix.Common;

/// <summary>
/// The account's state in the running world boss event.
/// </summary>
public sealed class WorldBossEvent
{
    public uint Catalysts { get; set; }
    public DateTime? AttackTimer { get; set; }
    public long BattleRewardChests { get; set; }
    public WorldBossTowerSegment CurrentSegment { get; set; }
    /// <summary>
    /// Daily chests ready to open, by chest number.
    /// </summary>
    public Dictionary<int, long> AvailableDailyChests { get; set; } = [];
    public WorldBossCatapult? Catapult { get; set; }
    public WorldBossProjectile? Projectile { get; set; }
    public List<UpgradeOffer> UpgradeOffers { get; set; } = [];
    public List<ProjectileOffer> ProjectileOffers { get; set; } = [];
    public WorldBossBattle? Battle { get; set; }
    public uint MaxInternationalRanks { get; set; }
    public uint MaxWorldRanks { get; set; }
    public uint MaxFighterRanks { get; set; }
}
