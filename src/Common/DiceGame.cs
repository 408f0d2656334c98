namespace TorleLix.Common;

/// <summary>
/// State of the daily dice game, filled from the "dicestatus" value:
/// [0] games left, [1] games per day, [2] next free game (server time), [3..7] the dice on the
/// table (all 0 when no round is open).
/// </summary>
public sealed class DiceGame(Account account)
{
    private const int GamesLeftIndex = 0, MaxGamesIndex = 1, NextFreeGameIndex = 2, DiceIndex = 3, DiceCount = 5;
    private int maxGames;

    public Account Account { get; } = account;

    /// <summary>The dice of the open round, or null when no round is open.</summary>
    public List<DiceType>? CurrentDice { get; private set; }

    public int GamesLeft { get; private set; }

    public DateTime NextFreeGame { get; private set; }

    /// <summary>How the open round was paid; None when unknown.</summary>
    public DiceGameType CurrentGameType { get; set; }

    public int MaxGames() => maxGames;

    public void ResetGame()
    {
        CurrentDice = null;
        CurrentGameType = DiceGameType.None;
    }

    /// <summary>Rolls the dice: an empty list opens a round, otherwise the RollAgain dice are rolled again.</summary>
    public Response RollDice(DiceGameType type, params DiceType[] dice)
        => Account.Send(new RollDiceCommand(type, dice));

    public void Update(string dicestatus)
    {
        var values = SFTools.MakeLongList(dicestatus);
        if (values.Length < DiceIndex)
            return;
        GamesLeft = (int)values[GamesLeftIndex];
        maxGames = (int)values[MaxGamesIndex];
        NextFreeGame = Account.Server.GetLocalTime(values[NextFreeGameIndex]);
        var dice = values.Skip(DiceIndex).Take(DiceCount).Select(v => (DiceType)v).ToList();
        CurrentDice = dice.Count == DiceCount && dice.Any(d => d != DiceType.RollAgain) ? dice : null;
    }
}
