// Stand-in for the game server (cmd.php): the look-up of another character (by name or player id),
// written with the OtherPlayer layouts, and the fortress attack on the opponent on offer and a new one.
using TorleLix.Common;

namespace TorleLix.Stubs;

public sealed partial class GameServer
{
    private GameCharacter? Find(string nameOrId) => Characters.Values.FirstOrDefault(ch =>
        ch.PlayerId.ToString() == nameOrId || ch.Name.Equals(nameOrId, StringComparison.OrdinalIgnoreCase));

    /// <summary>The soldiers an attack needs: the defenders' archers and mages.</summary>
    private static int SoldierAdvice(GameCharacter o) => o.FortressUnitCount[2] + o.FortressUnitCount[1];

    /// <summary>What a won attack takes: a tenth of the saved wood and stone.</summary>
    private static long[] Loot(GameCharacter o) => [o.FortressSaved[0] / 10, o.FortressSaved[1] / 10];

    /// <summary>Argument: name or player id.</summary>
    private GameAnswer OtherCharacter(GameCharacter c, string[] a)
    {
        if (a.Length < 1 || Find(a[0]) is not { } o) return GameAnswer.Error("player not found");
        var info = new long[OtherPlayer.FortressLootStone + 1];
        (info[OtherPlayer.FortressArchers], info[OtherPlayer.FortressMages]) = (o.FortressUnitCount[2], o.FortressUnitCount[1]);
        (info[OtherPlayer.FortressLootWood], info[OtherPlayer.FortressLootStone]) = (Loot(o)[0], Loot(o)[1]);
        return GameState.Write(c)
            .Add("otherplayersavecharacter", GameState.Save(o).Take(OtherPlayer.SaveSize))
            .Add("otherplayername", o.Name)
            .Add("soldieradvice", SoldierAdvice(o))
            .Add("otherplayerfortressinfo", info);
    }

    /// <summary>Arguments: mushroom, mail index (0). A new opponent, the character after the current one by
    /// player id (never the character itself): free once an hour, else for a mushroom.</summary>
    private GameAnswer FortressNewEnemy(GameCharacter c, long[] n)
    {
        var free = c.FortressNextFreeEnemy <= Now;
        if (n[1] != 0 || (!free && (n[0] == 0 || c.Mushrooms < 1))) return GameAnswer.Error("cannot do this right now");
        var others = Characters.Values.Where(o => o != c).OrderBy(o => o.PlayerId).ToList();
        if (others.Count == 0) return GameAnswer.Error("cannot do this right now");
        c.FortressEnemy = (others.FirstOrDefault(o => o.PlayerId > c.FortressEnemy) ?? others[0]).PlayerId;
        if (free) c.FortressNextFreeEnemy = Now + 3600;
        else c.Mushrooms--;
        return GameState.Write(c);
    }

    /// <summary>Argument: soldiers sent against the opponent on offer; they fall. With at least the advised
    /// number the attack is won and takes the loot.</summary>
    private GameAnswer FortressAttack(GameCharacter c, long[] n)
    {
        if (Find(c.FortressEnemy.ToString()) is not { } o || n[0] < 1 || n[0] > c.FortressUnitCount[0])
            return GameAnswer.Error("cannot do this right now");
        var won = n[0] >= SoldierAdvice(o);
        c.FortressUnitCount[0] -= (int)n[0];
        if (won)
            for (var i = 0; i < 2; i++)
            {
                var loot = Loot(o)[i];
                (c.FortressSaved[i], o.FortressSaved[i]) = (c.FortressSaved[i] + loot, o.FortressSaved[i] - loot);
            }
        c.FortressEnemy = 0;
        var answer = GameState.Fight(c, o.Name, 0, 0, answer: GameState.Write(c));
        return won ? answer : answer.Add("fightresult", new long[9]);
    }
}
