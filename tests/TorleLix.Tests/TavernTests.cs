/*
 * Tests of the account's tavern tasks (quests, city guard, expeditions, toilet and dice game)
 * against the game character in Harness.StandIn.Game. Each test logs in a fresh user, sets account
 * settings by key and changes the character's fields. It then calls acc.update() before running a
 * tasker method. Results are checked on both sides: the commands the game received for that user,
 * and the character's fields compared with the account's own view. Passing time is simulated by
 * setting BusyUntil to GameCharacter.Now - 1 and updating again.
 */
using TorleLix.Common;
using TorleLix.Stubs;

namespace TorleLix.Tests;

/// <summary>Tavern quests, city guard, expeditions, toilet and dice game of a running account.</summary>
public class TavernTests
{
    /// <summary>
    /// Logs in a new account and pairs it with the game character of the same user name, so a test
    /// can change either side.
    /// </summary>
    private static (Account Acc, GameCharacter Char) Login(string user)
    {
        var acc = Harness.LoginNewAccount(user);
        return (acc, Harness.StandIn.Game.Characters[user]);
    }

    private static List<ReceivedCommand> Received(string user)
    {
        // Received holds the commands of all users, so filtering by character keeps each test to
        // its own. ToList takes a copy at call time, so it is called again after more commands.
        return Harness.StandIn.Game.Received.Where(c => c.Character == user).ToList();
    }

    [Fact]
    public void DoAdventure_buys_beer_starts_the_best_gold_quest_skips_it_with_a_glass_and_finishes_the_next_with_its_fight()
    {
        var (acc, ch) = Login("t2quest");
        acc.Settings["TAVERN.MODE"] = nameof(QuestSelectionMode.Gold);
        acc.Settings["TAVERN.BEER"] = "2";
        acc.Settings["TAVERN.SKIP.GLASS"] = "1";
        acc.Settings["TAVERN.SKIP.GLASS_MINUTES"] = "0";
        ch.Alu = 2; // every offer needs at least five minutes of thirst
        // Picks the offer with the most silver per second, counted from 1 because that is how
        // StartQuest's argument numbers the offers.
        var best = ch.Quests.Select((q, i) => (Ratio: q.Silver / (double)q.Seconds, Index: i + 1)).MaxBy(q => q.Ratio).Index;
        var glasses = ch.Hourglasses;
        // Pulls the lowered Alu into the account before the tasker runs.
        acc.update();

        acc.Taskers.Adventure.DoAdventure();

        var sent = Received("t2quest");
        Assert.Contains(sent, c => c.Name == "BuyBeer");
        Assert.Contains(sent, c => c.Name == "StartQuest" && c.Args[0] == best.ToString());
        // The skip goes out as FinishQuest with the Glass skip type and costs exactly one
        // hourglass.
        Assert.Contains(sent, c => c.Name == "FinishQuest" && c.Args[0] == ((int)SkipType.Glass).ToString());
        Assert.Equal(glasses - 1, ch.Hourglasses);
        Assert.Equal(ActionType.None, acc.CurrentAction);

        // Without glass skips, the next quest is started and left running on both sides.
        acc.Settings["TAVERN.SKIP.GLASS"] = "0";
        acc.Taskers.Adventure.DoAdventure();
        Assert.Equal(ActionType.Quest, ch.Action);
        Assert.Equal(ActionType.Quest, acc.CurrentAction);
        ch.BusyUntil = GameCharacter.Now - 1; // the quest's time is over
        acc.update();
        var silver = ch.Silver;

        // Here the quest is due, so it is finished normally, as the None skip type shows, and paid
        // in silver.
        acc.Taskers.Adventure.DoAdventure();

        Assert.Equal(ActionType.None, ch.Action);
        Assert.True(ch.Silver > silver);
        Assert.Contains(Received("t2quest"), c => c.Name == "FinishQuest" && c.Args[0] == ((int)SkipType.None).ToString());
        Assert.Contains(acc.Log.GetEntries(), e => e.Entry.StartsWith("Quest done:"));
    }

    [Fact]
    public void City_guard_starts_without_tavern_is_paid_once_over_and_StartCityGuardNow_aborts_a_quest_for_it()
    {
        var (acc, ch) = Login("t2guard");
        // With the tavern off, the city guard is the only adventure left.
        acc.Settings["TAVERN"] = "0";
        acc.Settings["TOWNWATCH.HOURS"] = "3";

        acc.Taskers.Adventure.DoAdventure();

        Assert.Contains(Received("t2guard"), c => c.Name == "CityGuard" && c.Args[0] == "3");
        Assert.Equal((ActionType.Work, 3L), (ch.Action, ch.ActionDetail));
        Assert.Equal(3, acc.WorkHours);
        ch.BusyUntil = GameCharacter.Now - 1; // the watch is over
        acc.update();
        var silver = ch.Silver;

        acc.Taskers.Adventure.DoAdventure();

        Assert.Contains(Received("t2guard"), c => c.Name == "FinishCityGuard");
        // Pay is hours times the hourly wage, e.g. 3 hours at the character's rate. acc.Gold is
        // that silver divided by 100.
        Assert.Equal(silver + 3 * ch.WagesPerHourSilver, ch.Silver);
        Assert.Equal(ch.Silver / 100.0, acc.Gold);
        Assert.Equal(ActionType.None, acc.CurrentAction);

        // Starts a quest so that StartCityGuardNow has one to stop before the two-hour watch.
        Assert.False(acc.Taskers.Adventure.StartQuest(acc.Tavern.Quest1).IsError);
        // Called through the running bot rather than the account's tasker.
        Bot.CurrentBot.StartCityGuardNow(2);

        Assert.Contains(Received("t2guard"), c => c.Name == "StopQuest");
        Assert.Equal((ActionType.Work, 2L), (ch.Action, ch.ActionDetail));
    }

    [Fact]
    public void Expedition_preference_is_switched_the_short_one_started_skipped_with_a_glass_and_run_to_its_end()
    {
        var (acc, ch) = Login("t2exp");
        acc.Settings["TAVERN.PREFER_EXPEDITIONS"] = "1";
        acc.Settings["EXPEDITION.LENGTH"] = nameof(ExpeditionLengthPreference.Short);
        acc.Settings["TAVERN.SKIP.GLASS"] = "1";
        acc.Settings["TAVERN.SKIP.GLASS_MINUTES"] = "0";
        // One hourglass allows exactly one skip; later waits must pass by themselves.
        ch.Hourglasses = 1;
        var silver = ch.Silver;

        acc.Taskers.Adventure.DoAdventure();

        // The game-side adventure preference is switched to expeditions, stored as "a".
        Assert.Equal("a", ch.AdventurePreference);
        // With Short preferred, the second offer is expected.
        Assert.Contains(Received("t2exp"), c => c.Name == "ExpeditionStart" && c.Args[0] == "2");
        Assert.Equal(ActionType.Expedition, ch.Action);
        // Up to 40 tasker calls drive the expedition. Once the hourglass is spent and a wait is
        // pending, the loop ends the wait by moving both BusyUntil fields into the past and
        // updating.
        for (var i = 0; i < 40 && ch.Action == ActionType.Expedition; i++)
        {
            if (ch.Hourglasses == 0 && ch.BusyUntil > GameCharacter.Now)
            {
                ch.Expedition.BusyUntil = ch.BusyUntil = GameCharacter.Now - 1; // the wait is over
                acc.update();
            }
            acc.Taskers.Adventure.DoAdventure();
        }

        Assert.Contains(Received("t2exp"), c => c.Name == "ExpeditionSkipWait" && c.Args[0] == ((int)SkipType.Glass).ToString());
        Assert.Equal(0, ch.Hourglasses);
        Assert.Equal(ActionType.None, ch.Action);
        // One expedition finished, with one target completed.
        Assert.Equal((1, 1), (ch.Expedition.Finished, ch.Expedition.TargetsCompleted));
        Assert.True(ch.Silver > silver);
    }

    [Fact]
    public void DoToilet_throws_the_cheapest_item_in_and_flushes_the_toilet_it_filled()
    {
        var (acc, ch) = Login("t2toilet");
        acc.Settings["TOILET.FLUSH"] = "1";
        // Ten mana short of full, so one more item fills the toilet.
        ch.ToiletMana = ch.ToiletManaMax - 10; // one more item fills it
        acc.update();
        var level = ch.ToiletLevel;
        var items = ch.Bag.Count(i => i != null);
        // Bag position of the hand item, which PutWC is expected to receive as its argument.
        var cheapest = ch.Bag.FindIndex(i => i?[Item.RecType] == (long)ItemType.Hand); // the mage's gloves, a warrior's dud

        acc.Taskers.Toilet.DoToilet();

        Assert.Contains(Received("t2toilet"), c => c.Name == "PutWC" && c.Args[0] == cheapest.ToString());
        // The put used the last sacrifice, so none are left.
        Assert.Equal(0, ch.ToiletSacrifices);
        Assert.Contains(Received("t2toilet"), c => c.Name == "ToiletFlush");
        Assert.Equal(level + 1, ch.ToiletLevel);
        Assert.Equal(level + 1, acc.Toilet.AuraLevel);
        Assert.Equal(items, ch.Bag.Count(i => i != null)); // one item in, the flush's item out
        Assert.False(acc.Toilet.HasSacrificesLeft);
    }

    [Fact]
    public void DoDiceGame_plays_the_free_game_then_hourglass_games_up_to_the_limit_and_keeps_the_prized_face()
    {
        var (acc, ch) = Login("t2dice");
        acc.Settings["DICE"] = "1";
        acc.Settings["DICE.MAX_GLASS_TRIES"] = "1";
        // LightProgress is indexed by a dungeon's offset from Desecrated_Catacombs; the tower's
        // entry is set to 0.
        ch.LightProgress[DungeonType.Tower - DungeonType.Desecrated_Catacombs] = 0; // the tower is open
        acc.update();
        var games = ch.DiceGamesLeft;

        acc.Taskers.DiceGame.DoDiceGame();

        var rolls = Received("t2dice").Where(c => c.Name == "RollDice").ToList();
        Assert.Equal(4, rolls.Count); // two games of two rounds
        // First roll of each game sends the game type and five zeros, a fresh throw.
        Assert.Equal($"{(int)DiceGameType.Free}/0/0/0/0/0", string.Join("/", rolls[0].Args));
        Assert.Equal($"{(int)DiceGameType.Hourglass}/0/0/0/0/0", string.Join("/", rolls[2].Args));
        // The second round keeps one face (all dice alike keep all: nothing to roll again).
        Assert.All(new[] { rolls[1], rolls[3] }, r => Assert.True(r.Args.Skip(1).Where(d => d != "0").Distinct().Count() <= 1));
        Assert.Equal(games - 2, ch.DiceGamesLeft);
        Assert.Equal(games - 2, acc.DiceGame.GamesLeft);
        // No dice remain open after the last game.
        Assert.Null(acc.DiceGame.CurrentDice);
    }

    [Fact]
    public void Default_settings_start_a_quest_by_the_smart_choice()
    {
        var (acc, ch) = Login("t2smart");

        acc.Taskers.Adventure.DoAdventure();

        Assert.Contains(Received("t2smart"), c => c.Name == "StartQuest");
        Assert.Equal(ActionType.Quest, ch.Action);
        // The started quest counts in the account's QuestCount.
        Assert.Equal(1, acc.Settings.QuestCount);
    }

    [Theory]
    [InlineData("1", 1)] // only the beer the quest needs
    [InlineData("0", 3)] // every beer the day's setting allows
    public void Beer_is_bought_one_by_one_as_needed_or_all_together(string separately, int beers)
    {
        // A separate user per case, so the two runs never share a character.
        var user = "t2beer" + separately;
        var (acc, ch) = Login(user);
        // Time mode, up to three beers a day, with Alu at 2 as in the quest test.
        acc.Settings["TAVERN.MODE"] = nameof(QuestSelectionMode.Time);
        acc.Settings["TAVERN.BEER"] = "3";
        acc.Settings["TAVERN.BEER.SEPARATELY"] = separately;
        ch.Alu = 2;
        acc.update();

        acc.Taskers.Adventure.DoAdventure();

        // Both sides agree: beer commands sent equal beers used.
        Assert.Equal(beers, Received(user).Count(c => c.Name == "BuyBeer"));
        Assert.Equal(beers, ch.UsedBeer);
        Assert.Equal(ActionType.Quest, ch.Action);
    }

    [Fact]
    public void Preference_is_kept_after_a_beer_and_a_quest_runs_instead()
    {
        var (acc, ch) = Login("t2keep");
        acc.Settings["TAVERN.PREFER_EXPEDITIONS"] = "1";
        // One beer already used today.
        ch.UsedBeer = 1;
        acc.update();

        acc.Taskers.Adventure.DoAdventure();

        // No UserSettingsUpdate means the adventure preference was left as it was.
        Assert.DoesNotContain(Received("t2keep"), c => c.Name == "UserSettingsUpdate");
        Assert.Equal(ActionType.Quest, ch.Action);
    }

    [Fact]
    public void Before_the_quest_start_time_the_guard_works_until_it()
    {
        var (acc, ch) = Login("t2early");
        var now = acc.Server.CurrentTime.TimeOfDay;
        // Quest start three hours ahead, capped at 86399 s (23:59:59) to stay within the day. At
        // 22:30 the cap gives a gap of about 1.5 hours.
        var start = TimeSpan.FromSeconds(Math.Min((now + TimeSpan.FromHours(3)).TotalSeconds, 86399));
        acc.Settings["TAVERN.QUESTSTART"] = start.ToString(@"hh\:mm\:ss");
        // Expected guard hours are the gap rounded half away from zero: 1 h 30 min gives 2. A
        // result of 0 means no guard command at all.
        var hours = (int)Math.Round((start - now).TotalHours, MidpointRounding.AwayFromZero);

        acc.Taskers.Adventure.DoAdventure();

        // Either one CityGuard with exactly those hours, or none.
        Assert.Equal(hours > 0 ? [hours.ToString()] : Array.Empty<string>(),
            Received("t2early").Where(c => c.Name == "CityGuard").Select(c => c.Args[0]).ToArray());
        Assert.NotEqual(ActionType.Quest, ch.Action);
    }

    [Fact]
    public void Twenty_minutes_before_the_guard_window_ends_no_guard_is_started()
    {
        var (acc, _) = Login("t2window");
        acc.Settings["TAVERN"] = "0";
        var now = acc.Server.CurrentTime.TimeOfDay;
        // Wraps a time into one day: at 00:30, now - 1 h is -00:30, and adding a day gives 23:30.
        TimeSpan OfDay(TimeSpan t) => TimeSpan.FromTicks((t.Ticks + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay);
        acc.Settings["TOWNWATCH.WINDOW.START"] = OfDay(now - TimeSpan.FromHours(1)).ToString(@"hh\:mm\:ss");
        // The window started an hour ago and ends 20 minutes from now, and the test expects no
        // guard to start this close to its end.
        acc.Settings["TOWNWATCH.WINDOW.END"] = OfDay(now + TimeSpan.FromMinutes(20)).ToString(@"hh\:mm\:ss");

        acc.Taskers.Adventure.DoAdventure();

        Assert.DoesNotContain(Received("t2window"), c => c.Name == "CityGuard");
    }

    [Fact]
    public void Dice_game_does_not_open_the_day_with_an_hourglass()
    {
        var (acc, ch) = Login("t2dicefree");
        acc.Settings["DICE"] = "1";
        acc.Settings["DICE.MAX_GLASS_TRIES"] = "5";
        ch.LightProgress[DungeonType.Tower - DungeonType.Desecrated_Catacombs] = 0;
        // The next free game lies 600 s ahead, so the day cannot open with a free game.
        ch.DiceNextFree = GameCharacter.Now + 600;
        acc.update();

        acc.Taskers.DiceGame.DoDiceGame();

        Assert.DoesNotContain(Received("t2dicefree"), c => c.Name == "RollDice");
        // No game used: the games left stay at the maximum.
        Assert.Equal(ch.DiceMaxGames, ch.DiceGamesLeft);
    }

    /// <summary>Puts the stand-in character into a running expedition at the given floor and stage.</summary>
    private static void RunningExpedition(GameCharacter ch, int floor, int stage)
    {
        // Makes the first offer the running expedition at the given floor and stage with no wait,
        // then builds a crossroad there.
        var e = ch.Expedition;
        (e.Running, e.Floor, e.Stage, e.BusyUntil) = (e.Offers[0], floor, stage, 0);
        e.NewCrossroad();
        (ch.Action, ch.BusyUntil) = (ActionType.Expedition, 0);
    }

    [Fact]
    public void Expedition_takes_the_egg_over_the_shorter_one_when_eggs_are_preferred()
    {
        var (acc, ch) = Login("t2egg");
        acc.Settings["TAVERN.PREFER_EXPEDITIONS"] = "1";
        acc.Settings["EXPEDITION.LENGTH"] = nameof(ExpeditionLengthPreference.Short);
        acc.Settings["EXPEDITION.PREFER_EGG"] = "1";
        // Already set to expeditions, so no switch is needed before starting.
        ch.AdventurePreference = "a";
        // Only the first offer has the egg, so with Short preferred, only the egg preference can
        // make offer 1 win.
        ch.Expedition.Offers[0] = ch.Expedition.Offers[0] with { Special = ExpeditionSpecial.Egg };
        acc.update();

        acc.Taskers.Adventure.DoAdventure();

        Assert.Contains(Received("t2egg"), c => c.Name == "ExpeditionStart" && c.Args[0] == "1");
        Assert.Equal(ch.Expedition.Offers[0], ch.Expedition.Running);
    }

    [Fact]
    public void Expedition_halftime_reward_is_taken_by_the_item_priority()
    {
        var (acc, ch) = Login("t2reward");
        // Wood ranks first, mushrooms second and gold last.
        acc.Settings["EXPEDITION.ITEM_PRIORITY"] = $"{RewardType.Wood},{RewardType.Mushrooms},{RewardType.Gold}";
        RunningExpedition(ch, GameExpedition.HalftimeFloor, GameExpedition.RewardStage);
        acc.update();
        var mushrooms = ch.Mushrooms;

        acc.Taskers.Adventure.DoAdventure();

        // Position of that reward in the halftime list; the pick command takes it counted from 1.
        var mushroomReward = ch.Expedition.HalftimeRewards.FindIndex(r => r.Code == 3);
        Assert.Contains(Received("t2reward"), c => c.Name == "ExpeditionPickEncounter" && c.Args[0] == (mushroomReward + 1).ToString());
        Assert.Equal(mushrooms + ch.Expedition.HalftimeRewards[mushroomReward].Amount, ch.Mushrooms);
        // After the pick, the expedition moves on to its wait stage.
        Assert.Equal(GameExpedition.WaitStage, ch.Expedition.Stage);
    }

    [Fact]
    public void Dice_reroll_keeps_a_listed_face_over_a_more_frequent_unlisted_one_and_ties_go_to_the_earlier()
    {
        var (acc, ch) = Login("t2dicekeep");
        acc.Settings["DICE"] = "1";
        acc.Settings["DICE.PRIORITY"] = $"{DiceType.Gold},{DiceType.Wood}";
        ch.LightProgress[DungeonType.Tower - DungeonType.Desecrated_Catacombs] = 0;
        ch.DiceNextFree = GameCharacter.Now + 600; // no second game after this one
        // Mushroom is the most frequent face but not listed, while Gold and Wood are listed. The
        // expected roll keeps only the fourth die, the gold one.
        ch.Dice = [(int)DiceType.Mushroom, (int)DiceType.Wood, (int)DiceType.Mushroom, (int)DiceType.Gold, (int)DiceType.Mushroom];
        acc.update();

        acc.Taskers.DiceGame.DoDiceGame();

        var roll = Assert.Single(Received("t2dicekeep"), c => c.Name == "RollDice");
        // Zeros mark dice thrown again; only the fourth position carries a kept value.
        Assert.Equal(["0", "0", "0", "2", "0"], roll.Args.Skip(1));
        Assert.Equal(ch.DiceMaxGames - 1, ch.DiceGamesLeft);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Quest_is_skipped_with_a_mushroom_only_in_happy_hour(bool happyHour)
    {
        var user = "t2happy" + (happyHour ? 1 : 0);
        var (acc, ch) = Login(user);
        acc.Settings["TAVERN.SKIP.MUSHROOMS"] = "1";
        // SkipAllowed stands for happy hour in this test.
        ch.SkipAllowed = happyHour;
        acc.update();
        var mushrooms = ch.Mushrooms;

        acc.Taskers.Adventure.DoAdventure();

        Assert.Contains(Received(user), c => c.Name == "StartQuest");
        Assert.Equal(happyHour, Received(user).Any(c => c.Name == "FinishQuest" && c.Args[0] == ((int)SkipType.Mushroom).ToString()));
        // A mushroom is spent only in happy hour, and then the quest is already finished.
        Assert.Equal(happyHour ? mushrooms - 1 : mushrooms, ch.Mushrooms);
        Assert.Equal(happyHour ? ActionType.None : ActionType.Quest, acc.CurrentAction);
    }

    [Fact]
    public void Quest_with_a_better_item_goes_before_gold_and_its_item_lands_in_the_bag()
    {
        var (acc, ch) = Login("t2item");
        acc.Settings["TAVERN.MODE"] = nameof(QuestSelectionMode.Gold);
        acc.Settings["TAVERN.PREFER"] = $"{PreferMode.Normal},{PreferMode.BetterItem}"; // the last entry ranks first
        // Warrior shoes whose attributes include 80 strength, which the last assertion looks for.
        var boots = GameItems.Equip(ItemType.Shoes, ClassType.Warrior, 30, 300, 0, 80, 20, 20, 80, 30, 1000);
        boots[Item.RecSocket] = 1; // from level 25 only socketed items are worth wearing
        // The item goes on the offer with the least silver per second, so gold mode alone would
        // never choose it.
        var poorest = ch.Quests.IndexOf(ch.Quests.MinBy(q => q.Silver / (double)q.Seconds)!);
        ch.Quests[poorest] = ch.Quests[poorest] with { Item = boots };
        acc.update();

        acc.Taskers.Adventure.DoAdventure();

        // Started by its index counted from 1.
        Assert.Contains(Received("t2item"), c => c.Name == "StartQuest" && c.Args[0] == (poorest + 1).ToString());
        ch.BusyUntil = GameCharacter.Now - 1;
        acc.update();

        acc.Taskers.Adventure.DoAdventure();

        // The same item object lands in the game bag. The account's bag sees shoes with 80
        // strength.
        Assert.Contains(ch.Bag, i => i == boots);
        Assert.Contains(acc.Log.GetEntries(), e => e.Entry.StartsWith("Quest done:") && e.Entry.Contains("Item found"));
        Assert.Contains(acc.Bag.GetItems<Item>(), i => i.Item.Position == ItemType.Shoes && i.Item.Attributes[Skilltype.Strength] == 80);
    }
}
