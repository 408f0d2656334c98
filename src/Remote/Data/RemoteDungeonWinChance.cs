/*
 * Describes the next monster of a dungeon and the simulated chance of beating it. From copies the
 * dungeon's type, progress and next free time, and the monster's name, level, class, health, armor
 * and five attributes into flat fields. It also turns the win rate from a fraction into a
 * percentage.
 */
using TorleLix.Common;
namespace TorleLix.Remote.Data;

public class RemoteDungeonWinChance : RemoteBaseClass
{
    public RemoteDungeonWinChance() : base(nameof(RemoteDungeonWinChance)) { }

    [DataMember] public DungeonType Dungeon { get; set; }

    [DataMember]
    [Comment("number of the monster fought next")]
    public int Progress { get; set; }

    [Comment("when the next fight here is free. Earlier ones cost a mushroom, the portal can't be fought again until then")]
    [DataMember]
    public DateTime NextFreeFight { get; set; }

    [DataMember] public string MonsterName { get; set; } = "";
    [DataMember] public int MonsterLevel { get; set; }
    [DataMember] public ClassType MonsterClass { get; set; }

    [DataMember(false)]
    public long MonsterHealth { get; set; }

    [DataMember(false)]
    public int MonsterArmor { get; set; }

    [DataMember(false)]
    [Comment("the monster's attributes. Endurance is Constitution")]
    public Dictionary<Skilltype, long> MonsterAttributes { get; set; } = new();

    [DataMember]
    [Comment("simulated win chance in percent (0-100)")]
    public decimal WinChancePercent { get; set; }

    /// <summary>
    /// NextFreeAttempt is read once, when From runs. The win rate is multiplied by 100 and rounded
    /// to one decimal, so 0.4567 gives 45.7. Math.Round on a decimal rounds midpoints to even, so
    /// 0.1225 gives 12.2.
    /// </summary>
    public static RemoteDungeonWinChance From(TorleLix.Common.Dungeon dungeon, Monster monster, decimal winRate) => new()
    {
        Dungeon = dungeon.Type,
        Progress = dungeon.Progress,
        NextFreeFight = dungeon.NextFreeAttempt(),
        MonsterName = monster.Name,
        MonsterLevel = monster.Level,
        MonsterClass = monster.Class,
        MonsterHealth = monster.Health,
        MonsterArmor = monster.Armor,
        MonsterAttributes = new Dictionary<Skilltype, long>
        {
            [Skilltype.Strength] = monster.Strength,
            [Skilltype.Dexterity] = monster.Dexterity,
            [Skilltype.Intelligence] = monster.Intelligence,
            [Skilltype.Endurance] = monster.Constitution,
            [Skilltype.Luck] = monster.Luck,
        },
        WinChancePercent = Math.Round(winRate * 100, 1),
    };
}
