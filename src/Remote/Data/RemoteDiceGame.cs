/*
 * Wraps one account's DiceGame for remote play in two steps. RollFirstRound pays for a roll of
 * five dice and records the payment in CurrentGameType. RollSecondRound rerolls the chosen dice
 * with that same payment and then resets the game. Both methods check state and a free bag slot
 * before calling RollDice, and return a refusal instead of throwing. An instance built without a
 * game refuses every roll.
 */
using TorleLix.Common;
using System.ServiceModel;

namespace TorleLix.Remote.Data;

[RemoteAccess(HttpMethod.OPTIONS | HttpMethod.GET | HttpMethod.POST)]
public class RemoteDiceGame : RemoteBaseClass
{
    public RemoteDiceGame() : base(nameof(RemoteDiceGame)) { }
    public RemoteDiceGame(DiceGame diceGame) : base(nameof(RemoteDiceGame))
    {
        _diceGame = diceGame;
        // A null CurrentDice becomes an empty list, so an empty list here means no round is
        // running.
        CurrentDice = diceGame.CurrentDice?.ToList() ?? [];
        GamesLeft = diceGame.GamesLeft;
        MaxGames = diceGame.MaxGames();
        NextFreeGame = diceGame.NextFreeGame;
    }

    private readonly DiceGame? _diceGame;

    [DataMember] public int GamesLeft { get; set; }
    [DataMember] public int MaxGames { get; set; }
    [DataMember] public DateTime NextFreeGame { get; set; }

    [DataMember(false)]
    [Comment("the 5 dice currently on the table, if a round is in progress")]
    public List<DiceType> CurrentDice { get; set; } = new();

    [OperationContract]
    [Comment("rolls all 5 dice of a new game, paid with Free (one of GamesLeft), Mushrooms or Hourglass")]
    public RemoteActionResult RollFirstRound(DiceGameType payWith)
    {
        switch (_diceGame)
        {
            case null: return RemoteActionResult.Refused("Unknown account");
            // A non-null CurrentDice means a first round was rolled and not yet finished.
            case { CurrentDice: not null }: return RemoteActionResult.Refused("A round is running, roll the second round first");
            default:
                if (!HasFreeBagSlot())
                {
                    return RemoteActionResult.Refused("The bag is full");
                }
                var account = _diceGame.Account;
                // Free checks GamesLeft, while Mushrooms and Hourglass check the account's stock.
                // Any other value maps to null and is passed on to RollDice.
                var error = payWith switch
                {
                    DiceGameType.Free when _diceGame.GamesLeft < 1 => "No games are left today",
                    DiceGameType.Mushrooms when account.Mushrooms < 1 => "No mushrooms left",
                    DiceGameType.Hourglass when account.QuickSandGlassAmount < 1 => "No hourglasses left",
                    DiceGameType.None => "Pay with Free, Mushrooms or Hourglass",
                    _ => null
                };
                if (error != null)
                {
                    return RemoteActionResult.Refused(error);
                }
                var response = _diceGame.RollDice(payWith);
                if (!response.IsError)
                {
                    // The payment type is stored only on success, so the second round can pay the
                    // same way.
                    _diceGame.CurrentGameType = payWith;
                }
                return RemoteActionResult.From(response);
        }
    }

    [OperationContract]
    [Comment("rolls again all dice that are RollAgain in keepDice, paid like the first round. keepDice has all 5 slots of CurrentDice, or is empty to collect five of a kind")]
    public RemoteActionResult RollSecondRound(List<DiceType> keepDice)
    {
        var current = _diceGame?.CurrentDice;
        if (current == null || current.Count != 5)
        {
            return RemoteActionResult.Refused("No first round was rolled");
        }
        // True when all five dice show the same face.
        var isFiveOfAKind = current.Distinct().Count() == 1;
        // Passes with exactly five entries, or with an empty list when the dice are five of a
        // kind. For example, [A,A,A,A,A] with an empty list passes, [A,A,B,A,A] with an empty list
        // is refused, and null is always refused.
        if ((keepDice == null || keepDice.Count != 5) && (!isFiveOfAKind || keepDice is not { Count: 0 }))
        {
            return RemoteActionResult.Refused("keepDice must have 5 dice");
        }
        // Slot i must be RollAgain or equal the die in slot i. An empty list passes because All is
        // true on no elements.
        if (!keepDice.Select((die, i) => die == DiceType.RollAgain || die == current[i]).All(valid => valid))
        {
            return RemoteActionResult.Refused("Only dice that are on the table can be kept");
        }
        if (_diceGame.CurrentGameType == DiceGameType.None)
        {
            return RemoteActionResult.Refused("It is unknown how the first round was paid");
        }
        if (!HasFreeBagSlot())
        {
            return RemoteActionResult.Refused("The bag is full");
        }
        // For five of a kind an empty keep array is sent, whatever keepDice held.
        var response = _diceGame.RollDice(_diceGame.CurrentGameType, isFiveOfAKind ? [] : keepDice.ToArray());
        if (!response.IsError)
        {
            // The game is reset only after a successful roll, so a failed second roll can be tried
            // again.
            _diceGame.ResetGame();
        }
        return RemoteActionResult.From(response);
    }

    /// <summary>
    /// True only when the game, the account's bag and at least one null slot all exist. A missing
    /// game or bag counts as full.
    /// </summary>
    private bool HasFreeBagSlot() => _diceGame?.Account.Bag?.Snapshot().Any(item => item == null) == true;
}
