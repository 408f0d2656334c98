// Stand-in for the game server (cmd.php): a character's underworld, written as the owntower list at
// the positions Response.ParseOwnTower and Underworld.UpdateTowerResponse read, and the gathering
// of its resources.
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
    public int[] UnitCount { get; } = [5, 3, 1];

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
            (t[146 + 148 * u + 1], t[146 + 148 * u + 3]) = (UnitCount[u], 10);
        for (var b = 0; b < Levels.Length; b++) t[448 + b] = Levels[b];
        (t[459], t[460], t[461], t[462], t[463]) = (Souls, 10_000, 50_000, 60_000, 100);
        (t[464], t[465], t[466]) = (GoldPit, 1_000_000, 1000);
        t[467] = ResourceTime;
        (t[473], t[474]) = (TimeMachine, 100);
        a.Add("owntower", t);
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
}
