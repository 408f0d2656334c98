// Stand-in for the game server (cmd.php): a character's underworld, written as the owntower list at
// the positions Response.ParseOwnTower and Underworld.UpdateTowerResponse read, and the gathering
// of its resources, building upgrades, unit upgrades and lures.
using TorleLix.Common;

namespace TorleLix.Stubs;

public sealed class GameUnderworld
{
    /// <summary>Building levels by UnderworldBuildingType - 1.</summary>
    public int[] Levels { get; } = [5, 3, 3, 3, 1, 1, 1, 1, 1, 1];
    /// <summary>Stock in the soul extractor, the gold pit (silver) and the time machine (thirst).</summary>
    public long Souls { get; set; } = 300;
    public long GoldPit { get; set; } = 500_00;
    public long TimeMachine { get; set; }
    public long SavedSouls { get; set; }
    public long ResourceTime { get; set; } = GameCharacter.Now;
    /// <summary>Heroes lured today; the gate (Levels[1]) allows up to five.</summary>
    public int LuredToday { get; set; }
    public int[] UnitCount { get; } = [5, 3, 1];
    /// <summary>Unit level and upgrades done, by UnderworldUnitType - 1.</summary>
    public int[] UnitLevel { get; } = [10, 10, 10];
    public int[] UnitUpgrades { get; } = [0, 0, 0];
    /// <summary>The building being upgraded (UnderworldBuildingType, 0 none), its start and end.</summary>
    public int Upgrade { get; set; }
    public long UpgradeBegan { get; set; }
    public long UpgradeFinish { get; set; }

    /// <summary>Building upgrade price (underworldprice, a building: seconds, silver, souls).</summary>
    public long[] BuildingPrice(int building) => [3600, 100_00L * (Levels[building - 1] + 1), 100L * (Levels[building - 1] + 1)];

    /// <summary>Unit upgrade price (underworldupgradeprice, a unit: next level, silver, souls).</summary>
    public long[] UnitPrice(int unit) => [UnitLevel[unit - 1] + 1, 50_00, 100];

    /// <summary>The owntower list: three companions of 148 values from 3 on, units at 146 + 148 (type - 1),
    /// buildings from 448, then souls, gold pit, times, lures and time machine up to 474.</summary>
    public void Write(GameCharacter c, GameAnswer a)
    {
        var t = new long[475];
        for (var i = 0; i < 3; i++)
        {
            var o = 3 + 148 * i;
            t[o] = c.Level;
            for (var k = 4; k <= 8; k++) t[o + k] = 100;
        }
        for (var u = 0; u < 3; u++)
            (t[146 + 148 * u], t[146 + 148 * u + 1], t[146 + 148 * u + 3]) = (UnitUpgrades[u], UnitCount[u], UnitLevel[u]);
        for (var b = 0; b < Levels.Length; b++) t[448 + b] = Levels[b];
        (t[459], t[460], t[461], t[462], t[463]) = (Souls, 10_000, 50_000, 60_000, 100);
        (t[464], t[465], t[466]) = (GoldPit, 1_000_000, 1000);
        (t[467], t[468], t[469], t[470], t[472]) = (ResourceTime, Upgrade, UpgradeFinish, UpgradeBegan, LuredToday);
        (t[473], t[474]) = (TimeMachine, 100);
        a.Add("owntower", t);
        a.Add("underworldprice", Enumerable.Range(1, Levels.Length).SelectMany(BuildingPrice));
        a.Add("underworldupgradeprice", Enumerable.Range(1, 3).SelectMany(UnitPrice));
    }
}

public sealed partial class GameServer
{
    /// <summary>Argument: UnderworldResourceType as the program sends it (1 souls, 2 gold, 4 thirst).</summary>
    private static GameAnswer? UnderworldGather(GameCharacter c, long[] n, string[] a)
    {
        if (c.Underworld is not { } u) return GameAnswer.Error("cannot do this right now");
        switch ((UnderworldResourceType)n[0])
        {
            case UnderworldResourceType.Souls: (u.SavedSouls, u.Souls) = (u.SavedSouls + u.Souls, 0); break;
            case UnderworldResourceType.Gold: (c.Silver, u.GoldPit) = (c.Silver + u.GoldPit, 0); break;
            case UnderworldResourceType.ALU: (c.Alu, u.TimeMachine) = (c.Alu + u.TimeMachine, 0); break;
            default: return GameAnswer.Error("cannot do this right now");
        }
        u.ResourceTime = GameCharacter.Now;
        return null;
    }

    /// <summary>Arguments: building, mushroom. One building at a time, for its underworldprice; an hour.</summary>
    private static GameAnswer? UnderworldBuildStart(GameCharacter c, long[] n, string[] a)
    {
        if (c.Underworld is not { } u || n[0] < 1 || n[0] > u.Levels.Length) return GameAnswer.Error("cannot do this right now");
        if (u.Upgrade != 0) return GameAnswer.Error("cannot build more then one building at once");
        if (PayUnderworld(c, u, u.BuildingPrice((int)n[0])) is { } refused) return refused;
        (u.Upgrade, u.UpgradeBegan, u.UpgradeFinish) = ((int)n[0], Now, Now + 3600);
        return null;
    }

    /// <summary>Argument: UnderworldUnitType. An upgrade for its underworldupgradeprice raises the unit's level.</summary>
    private static GameAnswer? UnderworldUpgradeUnit(GameCharacter c, long[] n, string[] a)
    {
        if (c.Underworld is not { } u || n[0] is < 1 or > 3) return GameAnswer.Error("cannot do this right now");
        if (PayUnderworld(c, u, u.UnitPrice((int)n[0])) is { } refused) return refused;
        (u.UnitLevel[n[0] - 1], u.UnitUpgrades[n[0] - 1]) = (u.UnitLevel[n[0] - 1] + 1, u.UnitUpgrades[n[0] - 1] + 1);
        return null;
    }

    /// <summary>Argument: the lured hero's player id. A lure of the day, as many as the gate allows; it is won.</summary>
    private GameAnswer UnderworldLure(GameCharacter c, string[] a)
    {
        if (c.Underworld is not { } u || a.Length < 1 || Find(a[0]) is not { } hero || hero == c
            || u.LuredToday >= Math.Min(u.Levels[(int)UnderworldBuildingType.Gate - 1], 5))
            return GameAnswer.Error("cannot do this right now");
        u.LuredToday++;
        return GameState.Fight(c, hero.Name, 0, 0, answer: GameState.Write(c));
    }

    /// <summary>Takes a price's silver (index 1) and saved souls (index 2).</summary>
    private static GameAnswer? PayUnderworld(GameCharacter c, GameUnderworld u, long[] price)
    {
        if (c.Silver < price[1]) return GameAnswer.Error("need more gold");
        if (u.SavedSouls < price[2]) return GameAnswer.Error("cannot do this right now");
        (c.Silver, u.SavedSouls) = (c.Silver - price[1], u.SavedSouls - price[2]);
        return null;
    }
}
