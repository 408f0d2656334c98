/*
 * Plays the account's daily dice games. DoDiceGame checks several gates first: the cooldown, the
 * setting, an unlocked tower, at least one pet, and the server clock. It then calls PlayGame in a
 * loop while games remain. Each PlayGame call either starts a game with a first roll, or, when
 * dice are already on the table, keeps one dice type and rerolls the rest in a second round. The
 * game type is chosen as free first, then hourglass, and is kept in DiceGame.CurrentGameType
 * between rounds. NextDicegameCheck is pushed one hour ahead on failures so that later DoDiceGame
 * calls return early.
 */
using TorleLix.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class DiceGameTasker : Tasker
{
    private readonly Account Acc;
    public DiceGameTasker(Account acc) : base(acc, LogSource.DiceGame) { Acc = acc; }
    public DiceGame DiceGame => Acc.DiceGame;
    private bool IsEpicEvent() => Acc.EventEffects.HasFlag(EventEffect.EpicGoodLuckExtravaganza);
    
    /// <summary>
    /// Local time before which DoDiceGame does nothing. Its default lets the first call run, and
    /// failed rolls set it one hour ahead.
    /// </summary>
    private DateTime NextDicegameCheck;

    public void DoDiceGame()
    {
        if (NextDicegameCheck > DateTime.Now)
            return;

        if (!Settings.DiceGameActive)
            return;

        // A missing tower entry counts as locked, because a null from ?. is not equal to true.
        if (Acc.DungeonCollection[DungeonType.Tower]?.IsUnlocked != true)
            return;

        if (Acc.PetCollection.Pets.IsEmpty())
            return;
        
        var time = Acc.Server.CurrentTime.TimeOfDay;
        // Skips server times from 23:59 up to 00:15. For example, 00:10 returns here and 00:15
        // passes.
        if (time >= new TimeSpan(23, 59, 00) || time < TimeSpan.FromMinutes(15))
            return;

        // During the epic event a free bag slot is needed. Without one this warns and sets the
        // next check one hour ahead.
        if (IsEpicEvent() && Acc.Bag.MakeFreeSlot() == null)
        {
            Warn("Must have an inventory slot to play dice game during epic event");
            NextDicegameCheck = DateTime.Now.AddHours(1);
        }
        
        // Stops when no games are left, when a round fails, or when no game type can be used.
        while (DiceGame.GamesLeft > 0)
            if (!PlayGame())
                break;
            else
                SFTools.SleepRandom(idxMin: 300, idxMax: 1400);
    }

    /// <summary>
    /// The first game may only be free. Later games prefer free, then hourglass, up to the lower of
    /// the setting and one less than the total. Example: total 10, left 7, so 3 played; setting 5
    /// allows 5; 2 hourglass games used leaves 3; with 1 glass, Hourglass is returned.
    /// </summary>
    private DiceGameType GetNextGameType()
    {
        var totalGames = DiceGame.MaxGames();
        var gamesPlayed = totalGames - DiceGame.GamesLeft;

        if (gamesPlayed == 0)
            return CanPlayForFree() ? DiceGameType.Free : DiceGameType.None;

        if (CanPlayForFree())
            return DiceGameType.Free;

        // If there are quicksand games available, use those
        var maxQuickSandGames = Math.Min(IsEpicEvent() ? Settings.DiceGameMaxHourGlassTryEpic : Settings.DiceGameMaxHourGlassTry, totalGames - 1);
        // Counts every game after the first as an hourglass game already played.
        var quickSandPlayedGames = gamesPlayed - 1;
        var quickSandGamesLeft = maxQuickSandGames - quickSandPlayedGames;
        var possibleQuickSandGames = (int)Acc.QuickSandGlassAmount;
        var canUseQuickSandGlass = Math.Min(quickSandGamesLeft, possibleQuickSandGames) > 0;
        if (canUseQuickSandGlass)
            return DiceGameType.Hourglass;

        return DiceGameType.None;
    }
    
    private bool CanPlayForFree()
    {
        // Returns false while the stored free-game timer is still in the future.
        if (DiceGame.NextFreeGame > DateTime.Now)
            return false;

        var now = Acc.Server.CurrentTime.TimeOfDay;
        if (now <= TimeSpan.FromMinutes(30))
            return false;
        if (now >= TimeSpan.FromHours(3))
            return true; // Should be reset by now.

        // Between 00:30 and 03:00 server time, the account is refreshed and the timer is checked
        // again.
        Acc.update();
        return DiceGame.NextFreeGame <= DateTime.Now;
    }
    
    private bool PlayGame()
    {
        if (Acc.Bag.MakeFreeSlot() == null)
        {
            Warn(Resources.inventarVollDiceGame);
            return false;
        }
        
        var currentRunningDice = DiceGame.CurrentDice;
        if (currentRunningDice is null)
            return PlayFirstRound();

        // Counts the distinct dice types in the current roll to spot a roll that is already all
        // one type.
        var uniqueTotems = currentRunningDice.Distinct().Count();
        // Free win already. Play.
        if (uniqueTotems == 1)
            return PlaySecondRound([]);
        
        SFTools.SleepRandomSeconds(minSec: 2, maxSec: 4);
        var diceToKeep = GetDiceToKeep(currentRunningDice);
        // Example: [Gold, Souls, Gold, Wood, Gold] with Gold kept becomes [Gold, RollAgain, Gold,
        // RollAgain, Gold].
        var selectedType = currentRunningDice.Select(dix => dix == diceToKeep ? dix : DiceType.RollAgain).ToArray();
        return PlaySecondRound(selectedType);
    }
    
    /// <summary>
    /// Returns the type to keep, or default(DiceType) when no rolled die is in the priority list.
    /// </summary>
    private DiceType GetDiceToKeep(List<DiceType> dices)
    {
        // Priority entries after the first None are ignored.
        var keepableDice = Settings.DiceGamePriority
            .Select(e => e.GetEnum())
            .TakeWhile(e => e != DiceType.None).ToList();

        if (Settings.DiceGamePrioritizeSoulsOnEpicEvent && IsEpicEvent() && dices.Contains(DiceType.Souls))
            return DiceType.Souls;

        if ((keepableDice).IsEmpty())
            return dices.GroupBy(a => a).OrderByDescending(a => a.Count()).Select(grp => grp.Key).FirstOrDefault();
        // Example: [Wood, Gold, Gold, Souls, Wood] with priority [Souls, Gold, Wood]. Gold and
        // Wood both count 2, and Gold ranks earlier, so Gold is kept.
        return dices.Where(keepableDice.Contains).GroupBy(e => e).OrderByDescending(grp => grp.Count())
            .ThenBy(grp => keepableDice.FindIndex(e => e == grp.Key)).Select(grp => grp.Key).FirstOrDefault();
    }
    
    private bool PlayFirstRound()
    {
        var gameType = GetNextGameType();
        if (gameType == DiceGameType.None)
            return false;
        InfoFmt(Resources.DiceGameRoundBegin, 1);
        // Stored before sending so that PlaySecondRound reuses the same type.
        DiceGame.CurrentGameType = gameType;
        var response = Acc.Send(new RollDiceCommand(gameType, []));
        // The roll counts as failed when the response is an error or leaves no dice.
        if (response.IsError || DiceGame.CurrentDice is not { Count: > 0 })
        {
            NextDicegameCheck = DateTime.Now.AddHours(1);
            Error("Could not roll dice: " + response.ErrorString);
            DiceGame.ResetGame();
            return false;
        }
        var selected = DiceGame.CurrentDice.Select(x => x.ToLocalizedString());
        var selectedString = string.Join(", ", selected);
        InfoFmt("    " + Resources.DiceGameRoundTypeResult, 1, selectedString);
        return true;
    }

    private bool PlaySecondRound(DiceType[] dices)
    {
        // Dice equal to default are left out of the log.
        var chosenDice = dices.Where(a => a != default).Select(a => a.ToLocalizedString());
        var selectedString = string.Join(", ", chosenDice);
        InfoFmt(Resources.DiceGameRoundTypeActionLog, 2, selectedString);
        // Without a recorded type, hourglass is used if the free timer is still running, and free
        // otherwise.
        var gameType = DiceGame.CurrentGameType != DiceGameType.None 
            ? DiceGame.CurrentGameType
            : DiceGame.NextFreeGame > DateTime.Now
                ? DiceGameType.Hourglass
                : DiceGameType.Free;
        var response = DiceGame.RollDice(gameType, dices);

        var currentRunningDice = DiceGame.CurrentDice;
        if (response.IsError || currentRunningDice is not { Count: > 0 })
        {
            Error("Error occured during second dice game round: " + response.ErrorString);
            NextDicegameCheck = DateTime.Now.AddHours(1);
            DiceGame.ResetGame();
            return false;
        }
        var selected = currentRunningDice.Select(x => x.ToLocalizedString());
        selectedString = string.Join(", ", selected);
        InfoFmt("    " + Resources.DiceGameRoundTypeResult, 2, selectedString);
        
        if (response.DiceReward is {} reward)
        {
            // Counts how many final dice match the rewarded type, for the log.
            var count = currentRunningDice.Count(d => d == reward.Type);
            InfoFmt(Resources.DiceGameWon, reward.Type.ToLocalizedString(), reward.Amount.Pretty(), count);
        }
        else
            Info(Resources.DiceGameLost);

        // Reset after a win or a loss, so the next PlayGame starts with a first round.
        DiceGame.ResetGame();
        return true;
    }
}
