namespace TorleLix.Common;

/// <summary>
/// Keeps the account's world boss state from the wb* response keys. Layouts (lists of numbers):
/// wbcharacter: catalysts, attack timer (unix, 0 = none), battle reward chests, current segment;
/// wbtower: weak point segment (0 = none), weak point hit (1/0), then per segment of
/// <see cref="WorldBossTowerSegment"/> its remaining and its full health;
/// wbupgradestore / wbammostore: offers of <see cref="UpgradeOfferSize"/> / <see cref="ProjectileOfferSize"/>
/// values (see UpgradeOffer.Parse / ProjectileOffer.Parse); wbammo: WorldBossProjectile.Parse;
/// wbupgrade: WorldBossCatapult.Parse; wbdailychests: the ready count of each daily chest.
/// </summary>
public sealed class WorldBoss(Account account)
{
    public const int UpgradeOfferSize = 7, ProjectileOfferSize = 6;

    public WorldBossEvent? Event { get; set; }

    private WorldBossEvent State => Event ??= new WorldBossEvent();

    private static long[] Values(string raw) => SFTools.MakeLongList(raw);

    public void UpdateWbCharacter(string raw)
    {
        var data = Values(raw);
        if (data.Length < 4)
            return;
        State.Catalysts = (uint)Math.Max(0, data[0]);
        State.AttackTimer = data[1] > 0 ? account.Server.GetLocalTime(data[1], 0) : null;
        State.BattleRewardChests = data[2];
        State.CurrentSegment = (WorldBossTowerSegment)data[3];
    }

    public void UpdateWbTower(string raw)
    {
        var data = Values(raw);
        if (data.Length < 2)
            return;
        var battle = new WorldBossBattle
        {
            WeakPoint = Enum.IsDefined((WorldBossTowerSegment)data[0]) ? (WorldBossTowerSegment)data[0] : null,
            WeakPointHit = data[1] != 0,
        };
        foreach (var (i, segment) in Enum.GetValues<WorldBossTowerSegment>().Index())
        {
            if (data.Length > 3 + 2 * i)
                battle.Segments[segment] = (data[2 + 2 * i], data[3 + 2 * i]);
        }
        State.Battle = battle;
    }

    public void UpdateWbUpgradeStore(string raw) =>
        State.UpgradeOffers = Values(raw).Chunk(UpgradeOfferSize).Where(o => o.Length >= 2).Select(UpgradeOffer.Parse).ToList();

    public void UpdateWbAmmoStore(string raw) =>
        State.ProjectileOffers = Values(raw).Chunk(ProjectileOfferSize).Select(ProjectileOffer.Parse).ToList();

    public void UpdateWbAmmo(string raw) => State.Projectile = WorldBossProjectile.Parse(Values(raw));

    public void UpdateWbUpgrade(string raw) => State.Catapult = WorldBossCatapult.Parse(Values(raw), account.Server);

    public void UpdateDailyChests(string raw) =>
        State.AvailableDailyChests = Values(raw).Index().ToDictionary(c => c.Index, c => c.Item);
}
