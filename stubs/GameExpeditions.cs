// Stand-in for the game server (cmd.php): expeditions. Two offers; a started expedition runs
// ten floors: a crossroad of encounters on each floor, a boss on floors 5 and 10, the halftime
// reward after the first boss and a wait after every step. The keys are written in the layouts
// the program's ExpeditionsEvent parsers read.
using TorleLix.Common;

namespace TorleLix.Stubs;

/// <summary>An expedition on offer: its target, two locations, its length (thirst in seconds), its special.</summary>
public sealed record GameExpeditionOffer(ExpeditionThing Target, int Location1, int Location2, int Seconds, ExpeditionSpecial Special);

public sealed class GameExpedition
{
    public const int Floors = 10, HalftimeFloor = 5, BossItems = 1;
    public const int ChoiceStage = 1, BossStage = 2, RewardStage = 3, WaitStage = 4;

    /// <summary>Seconds of waiting that one hourglass skips.</summary>
    public const int SecondsPerGlass = 750;

    public List<GameExpeditionOffer> Offers { get; } =
    [
        new(ExpeditionThing.Dragon, 1, 2, 3600, ExpeditionSpecial.None),
        new(ExpeditionThing.Klaus, 3, 4, 1800, ExpeditionSpecial.None),
    ];

    public GameExpeditionOffer? Running { get; set; }
    public int Floor { get; set; }
    public int Stage { get; set; }
    public int TargetCurrent { get; set; }
    public int TargetAmount { get; set; } = 3;
    public int Heroism { get; set; }
    public int[] Items { get; } = new int[4];
    public List<(ExpeditionThing Thing, int Heroism)> Crossroad { get; } = [];
    public long BusyStart { get; set; }
    public long BusyUntil { get; set; }

    /// <summary>The halftime reward offers as (reward code, amount): gold or mushrooms.</summary>
    public List<(long Code, long Amount)> HalftimeRewards { get; } = [(4, 500_00), (3, 2)];

    /// <summary>Expeditions finished, and how many of them with their target complete.</summary>
    public int Finished { get; set; }
    public int TargetsCompleted { get; set; }

    /// <summary>A step's wait: a tenth of the expedition's length.</summary>
    public int WaitSeconds => (Running?.Seconds ?? 600) / Floors;

    /// <summary>The crossroad of a floor: a dummy worth some heroism, and the target.</summary>
    public void NewCrossroad()
    {
        Crossroad.Clear();
        Crossroad.Add((ExpeditionThing.Dummy1, 5));
        Crossroad.Add((Running!.Target, 0));
    }
}

/// <summary>The expedition keys of the state (GameState.Write).</summary>
public static class GameExpeditionKeys
{
    public static void Write(GameCharacter c, GameAnswer a)
    {
        var e = c.Expedition;
        a.Add("expeditionevent", new[] { GameCharacter.Now - 86400, GameCharacter.Now + 86400 });
        a.Add("expeditions", e.Offers.SelectMany(o => new long[] { (long)o.Target, 0, 0, 0, o.Location1, o.Location2, o.Seconds, (long)o.Special }));
        if (e.Running is not { } running)
            return;
        var state = new long[17];
        (state[0], state[2], state[3], state[7], state[8], state[13], state[15], state[16]) =
            (e.Floor, e.Stage, (long)running.Target, e.TargetCurrent, e.TargetAmount, e.Heroism, e.BusyStart, e.BusyUntil);
        for (var i = 0; i < e.Items.Length; i++) state[9 + i] = e.Items[i];
        a.Add("expeditionstate", state);
        a.Add("expeditioncrossroad", e.Crossroad.SelectMany(x => new long[] { (long)x.Thing, x.Heroism }));
        if (e.Stage == GameExpedition.BossStage)
            a.Add("expeditionmonster", new long[] { 100 + e.Floor, GameExpedition.BossItems });
        if (e.Stage == GameExpedition.RewardStage)
            a.Add("expeditionhalftime", new long[] { -(100 + e.Floor) }.Concat(e.HalftimeRewards.SelectMany(r => new[] { r.Code, r.Amount })));
    }
}

public sealed partial class GameServer
{
    /// <summary>Argument: offer position (from 1). Costs the offer's length in thirst.</summary>
    private static GameAnswer? ExpeditionStart(GameCharacter c, long[] n, string[] a)
    {
        if (Busy(c) is { } busy) return busy;
        var e = c.Expedition;
        if (n[0] < 1 || n[0] > e.Offers.Count) return GameAnswer.Error("cannot do this right now");
        var offer = e.Offers[(int)n[0] - 1];
        if (c.Alu < offer.Seconds / 60.0) return GameAnswer.Error("need more adventurelust");
        c.Alu -= offer.Seconds / 60.0;
        (e.Running, e.Floor, e.Stage, e.TargetCurrent, e.Heroism, e.BusyStart, e.BusyUntil) = (offer, 1, GameExpedition.ChoiceStage, 0, 0, 0, 0);
        Array.Clear(e.Items);
        e.NewCrossroad();
        return Start(c, ActionType.Expedition, n[0], 0);
    }

    /// <summary>
    /// Argument: position (from 1). Chooses an encounter of the crossroad (after a wait, the next
    /// floor's), fights the boss, takes a halftime reward, or ends the expedition after the last wait.
    /// </summary>
    private static GameAnswer? ExpeditionPickEncounter(GameCharacter c, long[] n, string[] a)
    {
        var e = c.Expedition;
        if (c.Action != ActionType.Expedition || e.Running is null) return GameAnswer.Error("cannot do this right now");
        if (e.Stage == GameExpedition.WaitStage && e.BusyUntil > Now) return GameAnswer.Error("cannot do this right now");
        var pick = (int)n[0] - 1;
        switch (e.Stage)
        {
            case GameExpedition.BossStage:
                e.Heroism += 10;
                if (e.Floor == GameExpedition.HalftimeFloor) e.Stage = GameExpedition.RewardStage;
                else Wait(c);
                return GameState.Fight(c, "Expedition boss", 0, 0, answer: GameState.Write(c));
            case GameExpedition.RewardStage:
                if (pick < 0 || pick >= e.HalftimeRewards.Count) return GameAnswer.Error("cannot do this right now");
                Give(c, e.HalftimeRewards[pick].Code, e.HalftimeRewards[pick].Amount);
                e.NewCrossroad();
                Wait(c);
                return null;
            case GameExpedition.WaitStage when e.Floor == GameExpedition.Floors:
                c.Silver += 100_00L * e.Heroism;
                e.Finished++;
                if (e.TargetCurrent >= e.TargetAmount) e.TargetsCompleted++;
                e.Running = null;
                Idle(c);
                return null;
        }
        if (pick < 0 || pick >= e.Crossroad.Count) return GameAnswer.Error("cannot do this right now");
        if (e.Stage == GameExpedition.WaitStage) e.Floor++;
        var (thing, heroism) = e.Crossroad[pick];
        e.Heroism += heroism;
        if (thing == e.Running.Target) e.TargetCurrent = Math.Min(e.TargetAmount, e.TargetCurrent + 1);
        if (e.Floor is GameExpedition.HalftimeFloor or GameExpedition.Floors)
        {
            (e.Stage, e.BusyStart, e.BusyUntil, c.BusyUntil) = (GameExpedition.BossStage, 0, 0, 0);
            return null;
        }
        e.NewCrossroad();
        Wait(c);
        return null;
    }

    /// <summary>Argument: SkipType. Ends the running wait: hourglasses for each started 750 seconds, or a mushroom.</summary>
    private static GameAnswer? ExpeditionSkipWait(GameCharacter c, long[] n, string[] a)
    {
        var e = c.Expedition;
        if (c.Action != ActionType.Expedition || e.Stage != GameExpedition.WaitStage || e.BusyUntil <= Now)
            return GameAnswer.Error("cannot do this right now");
        switch ((SkipType)n[0])
        {
            case SkipType.Glass:
                var glasses = (e.BusyUntil - Now + GameExpedition.SecondsPerGlass - 1) / GameExpedition.SecondsPerGlass;
                if (c.Hourglasses < glasses) return GameAnswer.Error("cannot do this right now");
                c.Hourglasses -= glasses;
                break;
            case SkipType.Mushroom:
                if (c.Mushrooms < 1) return GameAnswer.Error("need more coins");
                c.Mushrooms--;
                break;
            default:
                return GameAnswer.Error("cannot do this right now");
        }
        (e.BusyUntil, c.BusyUntil) = (Now, Now);
        return null;
    }

    private static void Wait(GameCharacter c)
    {
        var e = c.Expedition;
        (e.Stage, e.BusyStart, e.BusyUntil) = (GameExpedition.WaitStage, Now, Now + e.WaitSeconds);
        c.BusyUntil = e.BusyUntil;
    }
}
