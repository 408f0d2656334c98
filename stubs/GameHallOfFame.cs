// Stand-in for the game server (cmd.php): the hall of fame of the characters, ranked by honor
// (then by name), as Response.ParseRanklistPlayer reads it.
using TorleLix.Common;

namespace TorleLix.Stubs;

public sealed partial class GameServer
{
    /// <summary>Arguments: rank, name, ranks before, ranks after. A name centres the page on that character.</summary>
    private GameAnswer? HallOfFameCharacter(GameCharacter c, long[] n, string[] a)
    {
        var ranked = Characters.Values.OrderByDescending(ch => ch.Honor).ThenBy(ch => ch.Name, StringComparer.OrdinalIgnoreCase).ToList();
        var centre = a.Length > 1 && a[1] != ""
            ? ranked.FindIndex(ch => ch.Name.Equals(a[1], StringComparison.OrdinalIgnoreCase))
            : (int)n[0] - 1;
        if (centre < 0 || centre >= ranked.Count) return GameAnswer.Error("player not found");
        var (from, to) = (Math.Max(0, centre - (int)n[2]), Math.Min(ranked.Count - 1, centre + (int)n[3]));
        var list = string.Concat(Enumerable.Range(from, to - from + 1).Select(i =>
            $"{i + 1},{ranked[i].Name},{ranked[i].Guild?.Name},{ranked[i].Level},{ranked[i].Honor},{(int)ranked[i].Class};"));
        return GameState.Write(c).Add("Ranklistplayer", list);
    }
}
