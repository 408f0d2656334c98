// Stand-in for the game server (cmd.php): the answers to the commands. Each handler changes the
// character as the request says and answers the whole state (GameState.Write) plus the keys of
// its action; a refused request answers an error text that the program's ResponseTypeParser knows.
using TorleLix.Common;

namespace TorleLix.Stubs;

public sealed partial class GameServer
{
    private delegate GameAnswer? Handler(GameCharacter c, long[] n, string[] args);

    private static long Now => GameCharacter.Now;

    /// <summary>Request name (as the program derives it from the command type) to handler.</summary>
    private static readonly Dictionary<string, Handler> Handlers = new()
    {
        // Tavern: quests, beer, city guard
        [Name<StartQuestCommand>()] = StartQuest,
        [Name<FinishQuestCommand>()] = FinishQuest,
        [Name<StopQuestCommand>()] = (c, n, a) => { c.Alu += c.Action == ActionType.Quest ? c.Quests[c.ActiveQuest - 1].Seconds / 60.0 : 0; Idle(c); return null; },
        [Name<BuyBeerCommand>()] = BuyBeer,
        [Name<CityGuardCommand>()] = (c, n, a) => Busy(c) ?? Start(c, ActionType.Work, n[0], n[0] * 3600),
        [Name<FinishCityGuardCommand>()] = FinishCityGuard,
        [Name<StopWorkCommand>()] = (c, n, a) => { Idle(c); return null; },
        [Name<UserSettingsUpdateCommand>()] = (c, n, a) => { if (n[0] == 6 && a.Length > 2) c.AdventurePreference = a[2]; return null; },
        [Name<SkillCommand>()] = Skill,
        // Expeditions (GameExpeditions.cs)
        [Name<ExpeditionStartCommand>()] = ExpeditionStart,
        [Name<ExpeditionPickEncounterCommand>()] = ExpeditionPickEncounter,
        [Name<ExpeditionSkipWaitCommand>()] = ExpeditionSkipWait,
        // Toilet
        [Name<PutWCCommand>()] = PutInToilet,
        [Name<ToiletFlushCommand>()] = FlushToilet,
        // Dice game
        ["RollDice"] = RollDice,
        // Mail
        [Name<ViewMailCommand>()] = ViewMail,
        [Name<ReliveGuildFightCommand>()] = ReliveGuildFight,
        [Name<DeleteMailCommand>()] = (c, n, a) => c.Mails.RemoveAll(m => m.Id == n[0]) > 0 ? null : GameAnswer.Error("cannot do this right now"),
        // Dungeons
        [Name<EnterLightDungeonCommand>()] = (c, n, a) => n[0] == (long)DungeonType.Aberrations ? ClassPortalBattle(c)
            : Dungeon(c, c.LightProgress, (int)(n[0] - (long)DungeonType.Desecrated_Catacombs), n[1] != 0),
        [Name<EnterShadowDungeonCommand>()] = (c, n, a) => Dungeon(c, c.ShadowProgress, (int)(n[0] - (long)DungeonType.Shadow_Desecrated_Catacombs), n[1] != 0),
        // The tower (light progress 15): argument the floor to fight (floors done + 1), mushroom.
        [Name<EnterTowerCommand>()] = (c, n, a) => n[0] != c.LightProgress[DungeonType.Tower - DungeonType.Desecrated_Catacombs] + 1
            ? GameAnswer.Error("cannot do this right now") : Dungeon(c, c.LightProgress, DungeonType.Tower - DungeonType.Desecrated_Catacombs, n[1] != 0),
        [Name<PlayerPortalBattleCommand>()] = PortalBattle,
        // Rewards
        [Name<WheelOfFortuneEnterCommand>()] = (c, n, a) => GameState.Write(c).Add("wheelsactive", GameState.WheelsActive(c)).Add("wheelsconfig", GameState.WheelsConfig(c)),
        [Name<WheelOfFortuneSpinCommand>()] = SpinWheel,
        [Name<OpenRewardsMail>()] = OpenRewardMail,
        [Name<CollectAdventCalendarCommand>()] = (c, n, a) =>
        {
            if (c.AdventReward is not { } reward) return GameAnswer.Error("cannot do this right now");
            Give(c, reward.Code, reward.Amount);
            c.AdventReward = null;
            return null;
        },
        [Name<CollectDailyQuestReward>()] = (c, n, a) => OpenChest(c, c.DailyTasks, c.DailyChests, n[0]),
        [Name<CollectEventTaskReward>()] = (c, n, a) => OpenChest(c, c.EventTasks, c.EventChests, n[0]),
        // Legendary dungeon
        [Name<LegendaryDungeonEnterCommand>()] = LegendaryDungeonEnter,
        [Name<LegendaryDungeonPickDoorCommand>()] = LegendaryDungeonPickDoor,
        ["IADungeonInteract"] = LegendaryDungeonInteract,
        [Name<LegendaryDungeonForcedContinueCommand>()] = LegendaryDungeonNextDoors,
        [Name<LegendaryDungeonRoomLeaveCommand>()] = LegendaryDungeonNextDoors,
        // Items, shops, witch
        [Name<SellCommand>()] = Sell,
        [Name<BuyShopCommand>()] = BuyShop,
        [Name<EquipCommand>()] = Equip,
        [Name<EquipMannequinCommand>()] = EquipMannequin,
        // The worn items and the mannequin's items change places.
        [Name<SwapMannequinCommand>()] = (c, n, a) =>
        {
            if (c.Mannequin is not { } mannequin) return GameAnswer.Error("cannot do this right now");
            var worn = c.Equipment.ToList();
            c.Equipment.Clear();
            foreach (var (slot, item) in mannequin) c.Equipment[slot] = item;
            mannequin.Clear();
            foreach (var (slot, item) in worn) mannequin[slot] = item;
            return null;
        },
        // A toilet key from the bag unlocks the toilet.
        [new OpenToiletCommand().CommandName()] = (c, n, a) =>
        {
            var key = c.Bag.FindIndex(i => i is not null && i[Item.RecType] == (long)ItemType.ToiletKey);
            if (key < 0 || c.ToiletLevel > 0) return GameAnswer.Error("cannot do this right now");
            (c.Bag[key], c.ToiletLevel) = (null, 1);
            return null;
        },
        [Name<WitchDropCommand>()] = WitchDrop,
        [Name<WitchEnchantCommand>()] = WitchEnchant,
        // Blacksmith
        [Name<BlacksmithCommand>()] = Blacksmith,
        [Name<ItemUpgradeCommand>()] = ItemUpgrade,
        // Mount
        [Name<LeaseMountCommand>()] = LeaseMount,
        // World boss
        [Name<WorldBossEnterCommand>()] = (c, n, a) =>
        {
            if (c.WbStart > Now || c.WbEnd < Now) return GameAnswer.Error("cannot do this right now");
            c.WbJoined = true;
            return null;
        },
        [new WorldBossUpdateCommand().CommandName()] = (c, n, a) => c.WbJoined ? null : GameAnswer.Error("cannot do this right now"),
        [new WorldBossCollectDailyChestsCommand().CommandName()] = WorldBossOpenChest,
        [Name<WorldBossBuyCatapultCommand>()] = WorldBossBuyCatapult,
        [new WorldBossChangeTargetCommand(WorldBossTowerSegment.Segment1).CommandName()] = (c, n, a) =>
        {
            if (!c.WbJoined || !Enum.IsDefined((WorldBossTowerSegment)n[0])) return GameAnswer.Error("cannot do this right now");
            c.WbSegment = (int)n[0];
            return null;
        },
        // Fortress
        [Name<FortressGatherCommand>()] = FortressGather,
        [Name<FortressBuildStartCommand>()] = FortressBuildStart,
        [Name<FortressBuildFinishCommand>()] = FortressBuildFinish,
        [Name<FortressBuildStopCommand>()] = (c, n, a) => { c.FortressUpgrade = 0; c.FortressUpgradeFinish = 0; return null; },
        [Name<FortressBuildUnitStartCommand>()] = TrainUnits,
        [Name<FortressUpgradeUnitCommand>()] = UpgradeUnit,
        // A search at a time, for the search price the state announces (fortressprice after the buildings).
        [Name<FortressGemStoneStartCommand>()] = (c, n, a) => c.GemSearchFinish != 0 ? GameAnswer.Error("cannot do this right now")
            : Pay(c, 1000_00L * ((int)FortressBuildingType.GroupBonus + 1), 100, 100) ?? Add(() => c.GemSearchFinish = Now + (n[0] != 0 ? 0 : 3600)),
        [Name<FortressGemStoneFinishCommand>()] = GemSearchFinish,
        // Pets
        [Name<FeedPetCommand>()] = FeedPet,
        [Name<PetPVPFightCommand>()] = PetArenaFight,
        [Name<ProduceJuiceCommand>()] = ProduceJuice,
        [Name<UnlockFeatureCommand>()] = UnlockFeature,
        [Name<PetDungeonFightCommand>()] = PetDungeonFight,
        // Guild and underworld: GameGuild.cs and GameUnderworld.cs
        [Name<GuildPortalBattleCommand>()] = GuildPortalBattle,
        [Name<StartRaidCommand>()] = StartRaid,
        [Name<AttackHydraCommand>()] = AttackHydra,
        [new SendGuildMessageCommand("").CommandName()] = GuildChat,
        [Name<UnderworldGatherCommand>()] = UnderworldGather,
        [Name<UnderworldBuildStartCommand>()] = UnderworldBuildStart,
        [Name<UnderworldUpgradeUnitCommand>()] = UnderworldUpgradeUnit,
        // Guild donations and fight sign-ups (GameGuild.cs)
        [Name<IncreaseGuildSkillCommand>()] = IncreaseGuildSkill,
        [Name<JoinAttackCommand>()] = (c, n, a) => SignUp(c, 10),
        [new JoinDefenseCommand().CommandName()] = (c, n, a) => SignUp(c, 1),
    };

    private GameAnswer Handle(GameCharacter c, string name, string[] args)
    {
        lock (c)
        {
            var numbers = args.Select(s => s.ConvertToInt64(0)).ToArray();
            // The hall of fame, a look-up and a fortress attack touch other characters, so the server instance answers them.
            var answer = name == Name<HallOfFameCharacterCommand>() ? HallOfFameCharacter(c, numbers, args)
                : name == Name<CharacterCommand>() ? OtherCharacter(c, args)
                : name == Name<FortressStartPlayerFightCommand>() ? FortressAttack(c, numbers)
                : name == Name<FortressRerollEnemyCommand>() ? FortressNewEnemy(c, numbers)
                : name == Name<UnderworldStartPVPCommand>() ? UnderworldLure(c, args)
                : Handlers.TryGetValue(name, out var handler) ? handler(c, numbers, args) : null;
            // Null: done, answer the state; errors, fights and states with extra keys come back whole.
            if (answer is null) return GameState.Write(c);
            return answer;
        }
    }

    private static GameAnswer? Busy(GameCharacter c) =>
        c.Action != ActionType.None ? GameAnswer.Error("cannot do this right now") : null;

    private static GameAnswer? Start(GameCharacter c, ActionType action, long detail, long seconds)
    {
        (c.Action, c.ActionDetail, c.BusyUntil) = (action, detail, Now + seconds);
        return null;
    }

    private static void Idle(GameCharacter c) => (c.Action, c.ActionDetail, c.BusyUntil) = (ActionType.None, 0, 0);

    private static GameAnswer? StartQuest(GameCharacter c, long[] n, string[] a)
    {
        if (Busy(c) is { } busy) return busy;
        if (n[0] < 1 || n[0] > c.Quests.Count) return GameAnswer.Error("cannot do this right now");
        var quest = c.Quests[(int)n[0] - 1];
        if (c.Alu < quest.Seconds / 60.0) return GameAnswer.Error("need more adventurelust");
        c.Alu -= quest.Seconds / 60.0;
        c.ActiveQuest = (int)n[0];
        return Start(c, ActionType.Quest, n[0], quest.Seconds);
    }

    /// <summary>Argument: SkipType. Ends the running quest (at once with an hourglass or a mushroom).</summary>
    private static GameAnswer? FinishQuest(GameCharacter c, long[] n, string[] a)
    {
        if (c.Action != ActionType.Quest) return GameAnswer.Error("cannot do this right now");
        var skip = (SkipType)n[0];
        if (skip == SkipType.Glass && c.Hourglasses < 1) return GameAnswer.Error("cannot do this right now");
        if (skip == SkipType.Mushroom && c.Mushrooms < 1) return GameAnswer.Error("need more coins");
        if (skip == SkipType.None && c.BusyUntil > Now) return GameAnswer.Error("cannot do this right now");
        if (skip == SkipType.Glass) c.Hourglasses--;
        if (skip == SkipType.Mushroom) c.Mushrooms--;
        var quest = c.Quests[c.ActiveQuest - 1];
        c.Silver += quest.Silver;
        c.Experience += quest.Xp;
        var item = quest.Item is { } won && c.AddToBag(won) >= 0 ? won : null;
        for (var i = 0; i < c.Quests.Count; i++) c.Quests[i] = c.NewQuest(i);
        Idle(c);
        return GameState.Fight(c, "Monster", quest.Silver, quest.Xp, item, answer: GameState.Write(c));
    }

    private static GameAnswer? BuyBeer(GameCharacter c, long[] n, string[] a)
    {
        if (c.Mushrooms < 1) return GameAnswer.Error("need more coins");
        if (c.UsedBeer >= c.BeerOnOffer || c.Alu + Tavern.ALU_PER_BEER > Tavern.MAX_ALU) return GameAnswer.Error("cannot do this right now");
        (c.Mushrooms, c.UsedBeer, c.Alu) = (c.Mushrooms - 1, c.UsedBeer + 1, c.Alu + Tavern.ALU_PER_BEER);
        return null;
    }

    /// <summary>Pays the wages of the hours worked; workreward is the pay in silver.</summary>
    private static GameAnswer? FinishCityGuard(GameCharacter c, long[] n, string[] a)
    {
        if (c.Action != ActionType.Work) return GameAnswer.Error("you are not working");
        if (c.BusyUntil > Now) return GameAnswer.Error("cannot do this right now");
        var pay = c.WagesPerHourSilver * c.ActionDetail;
        c.Silver += pay;
        Idle(c);
        return GameState.Write(c).Add("workreward", pay);
    }

    /// <summary>Arguments: skill, the new base value. A point costs the new value in gold.</summary>
    private static GameAnswer? Skill(GameCharacter c, long[] n, string[] a)
    {
        if (n[0] < 1 || n[0] > 5) return GameAnswer.Error("cannot do this right now");
        if (c.Silver < n[1] * 100) return GameAnswer.Error("need more gold");
        c.Silver -= n[1] * 100;
        c.BaseAttributes[n[0] - 1] = n[1];
        return null;
    }

    private static GameAnswer? PutInToilet(GameCharacter c, long[] n, string[] a)
    {
        if (c.BagAt((int)n[0]) is not { } item) return GameAnswer.Error("cannot do this right now");
        if (c.ToiletSacrifices < 1) return GameAnswer.Error("items cannot be flushed twice");
        if (c.ToiletMana >= c.ToiletManaMax) return GameAnswer.Error("toilett is full");
        c.Bag[(int)n[0]] = null;
        c.ToiletSacrifices--;
        c.ToiletUsedToday = true;
        c.ToiletMana = Math.Min(c.ToiletManaMax, c.ToiletMana + 50);
        return null;
    }

    /// <summary>A full toilet gives an item into the bag and rises a level.</summary>
    private static GameAnswer? FlushToilet(GameCharacter c, long[] n, string[] a)
    {
        if (c.ToiletMana < c.ToiletManaMax) return GameAnswer.Error("toilett is not full");
        if (c.AddToBag(GameItems.Equip(ItemType.Amulet, ClassType.All, 20 + c.ToiletLevel, 0, 0, 30, 30, 30, 30, 30, 5000)) < 0)
            return GameAnswer.Error("need free backpack slot");
        (c.ToiletLevel, c.ToiletMana, c.ToiletManaMax) = (c.ToiletLevel + 1, 0, c.ToiletManaMax + 50);
        return null;
    }

    /// <summary>
    /// Arguments: game type, five dice. All zero opens a round (a free game sets the next free time,
    /// an hourglass game takes one); otherwise the dice given as RollAgain are rolled again, the
    /// round ends, dicereward names the face that came most often and the amount, and the dice of
    /// the answer are the final ones.
    /// </summary>
    private static GameAnswer? RollDice(GameCharacter c, long[] n, string[] a)
    {
        var type = (DiceGameType)n[0];
        var dice = n.Skip(1).Take(5).Select(d => (int)d).ToArray();
        static int Roll() => Random.Shared.Next((int)DiceType.Mushroom, (int)DiceType.Hourglass + 1);
        if (c.Dice.All(d => d == 0))
        {
            if (c.DiceGamesLeft < 1) return GameAnswer.Error("cannot do this right now");
            if (type == DiceGameType.Free && c.DiceNextFree > Now) return GameAnswer.Error("cannot do this right now");
            if (type == DiceGameType.Hourglass && c.Hourglasses < 1) return GameAnswer.Error("cannot do this right now");
            if (type == DiceGameType.Free) c.DiceNextFree = Now + 600;
            if (type == DiceGameType.Hourglass) c.Hourglasses--;
            c.Dice = Enumerable.Range(0, 5).Select(_ => Roll()).ToArray();
            return null;
        }
        var final = c.Dice.Select((d, i) => dice.Length > i && dice[i] == (int)DiceType.RollAgain ? Roll() : d).ToArray();
        if (dice.All(d => d == 0)) final = c.Dice;
        var best = final.GroupBy(d => d).MaxBy(g => g.Count())!;
        var amount = best.Key == (int)DiceType.Gold ? 1000_00L * best.Count() : best.Count();
        if (best.Key == (int)DiceType.Gold) c.Silver += amount;
        if (best.Key == (int)DiceType.Mushroom) c.Mushrooms += amount;
        if (best.Key == (int)DiceType.Hourglass) c.Hourglasses += amount;
        c.Dice = final;
        c.DiceGamesLeft--;
        var answer = GameState.Write(c).Add("dicereward", $"{best.Key + 1}/{amount}");
        c.Dice = new int[5];
        return answer;
    }

    private static GameAnswer? ViewMail(GameCharacter c, long[] n, string[] a)
    {
        if (c.Mails.FirstOrDefault(m => m.Id == n[0]) is not { } mail) return GameAnswer.Error("cannot do this right now");
        mail.Read = true;
        return GameState.Write(c).Add("messagetext", GameState.Enc(mail.Text));
    }

    /// <summary>
    /// Arguments: the other guild's id, combat log index. Replays a guild fight of the combat log as
    /// two fights; ownpetsstats carries the outcome (1 won) and at 6 the members left over.
    /// </summary>
    private static GameAnswer? ReliveGuildFight(GameCharacter c, long[] n, string[] a)
    {
        if (n.Length < 2 || c.CombatLog.FirstOrDefault(m => m.Id == n[1]) is not { Type: 2 } log)
            return GameAnswer.Error("cannot do this right now");
        var answer = GameState.Write(c);
        GameState.Fight(c, log.Name + " fighter 1", 0, 0, answer: answer, number: "1");
        GameState.Fight(c, log.Name + " fighter 2", 0, 0, answer: answer, number: "2");
        return answer.Add("ownpetsstats", new[] { log.Subject == "1" ? 1 : 0, 0, 0, 0, 0, 0, 3 });
    }

    /// <summary>Arguments: dungeon, mushroom. A free fight once an hour, else a mushroom; a won fight opens the next floor.</summary>
    private static GameAnswer? Dungeon(GameCharacter c, int[] progress, int index, bool mushroom)
    {
        if (index < 0 || index >= progress.Length || progress[index] < 0) return GameAnswer.Error("cannot do this right now");
        if (c.NextFreeDungeon > Now && !(mushroom && c.Mushrooms > 0)) return GameAnswer.Error("cannot do this right now");
        if (c.NextFreeDungeon > Now) c.Mushrooms--;
        else c.NextFreeDungeon = Now + 3600;
        progress[index]++;
        c.Experience += 1000;
        return GameState.Fight(c, "Dungeon monster", 0, 1000, answer: GameState.Write(c));
    }

    private static int Today => DateTime.UtcNow.DayOfYear;

    /// <summary>The demon portal: one fight a server day, a won fight opens the next level.</summary>
    private static GameAnswer? PortalBattle(GameCharacter c, long[] n, string[] a)
    {
        if (c.PortalDay == 0 || c.PortalDay == Today) return GameAnswer.Error("cannot do this right now");
        (c.PortalDay, c.PortalLevel) = (Today, c.PortalLevel + 1);
        return GameState.Fight(c, "Portal", 0, 0, answer: GameState.Write(c));
    }

    /// <summary>The class portal (entered as the light dungeon Aberrations): one fight a server day.</summary>
    private static GameAnswer? ClassPortalBattle(GameCharacter c)
    {
        if (c.ClassPortalDay == Today) return GameAnswer.Error("cannot do this right now");
        (c.ClassPortalDay, c.ClassPortalLevel) = (Today, c.ClassPortalLevel + 1);
        return GameState.Fight(c, "Class portal", 0, 0, answer: GameState.Write(c));
    }

    /// <summary>Gives a reward by its reward code (RewardTypeExtensions.ParseReward): 3 mushrooms, 4 gold, 5 lucky coins.</summary>
    private static void Give(GameCharacter c, long code, long amount)
    {
        if (code == 3) c.Mushrooms += amount;
        if (code == 4) c.Silver += amount;
        if (code == 5) c.LuckyCoins += amount;
    }

    /// <summary>Arguments: wheel type, payment (1 mushroom, 2 ten lucky coins, 4 the free turn of the day).</summary>
    private static GameAnswer? SpinWheel(GameCharacter c, long[] n, string[] a)
    {
        if (n.Length < 2 || n[0] != c.WheelType || c.WheelTurnsToday >= c.WheelMaxTurns) return GameAnswer.Error("cannot do this right now");
        switch (n[1])
        {
            case 4 when c.WheelTurnsToday == 0 && c.WheelNextFree <= Now: c.WheelNextFree = Now + 86400; break;
            case 2 when c.LuckyCoins >= 10: c.LuckyCoins -= 10; break;
            case 1 when c.Mushrooms >= 1: c.Mushrooms--; break;
            default: return GameAnswer.Error("cannot do this right now");
        }
        c.WheelTurnsToday++;
        c.Silver += 1000_00;
        return GameState.Write(c).Add("wheelsactive", GameState.WheelsActive(c))
            .Add("wheelresult", $"{(int)FortuneResponseType.Gold_Small}/100000");
    }

    /// <summary>Argument: reward mail id. An unclaimed mail within its time gives its reward.</summary>
    private static GameAnswer? OpenRewardMail(GameCharacter c, long[] n, string[] a)
    {
        if (c.RewardMails.FirstOrDefault(m => m.Id == n[0]) is not { Status: < 2 } mail || mail.Until < Now)
            return GameAnswer.Error("cannot do this right now");
        mail.Status = 2;
        Give(c, mail.Code, mail.Amount);
        return null;
    }

    /// <summary>Argument: chest index. A chest opens once the finished tasks give its points.</summary>
    private static GameAnswer? OpenChest(GameCharacter c, List<GameTaskState> tasks, List<GameChest> chests, long index)
    {
        var points = tasks.Where(t => t.Current >= t.Target).Sum(t => t.Points);
        if (index < 0 || index >= chests.Count || chests[(int)index] is not { Opened: false } chest || chest.RequiredPoints > points)
            return GameAnswer.Error("cannot do this right now");
        chest.Opened = true;
        Give(c, chest.Code, chest.Amount);
        return null;
    }

    /// <summary>Argument: theme. Enters the running event's dungeon at its door selection.</summary>
    private static GameAnswer? LegendaryDungeonEnter(GameCharacter c, long[] n, string[] a)
    {
        if (c.LdTheme < 1 || n[0] != c.LdTheme || c.LdStart > Now || c.LdEnd < Now) return GameAnswer.Error("cannot do this right now");
        if (c.LdStage is LegendaryDungeonStage.NotEntered or LegendaryDungeonStage.Healing)
            (c.LdStage, c.LdFloor) = (LegendaryDungeonStage.DoorSelect, Math.Max(1, c.LdFloor));
        return null;
    }

    /// <summary>Arguments: door index, door type. Goes through the door into the next floor's room.</summary>
    private static GameAnswer? LegendaryDungeonPickDoor(GameCharacter c, long[] n, string[] a)
    {
        if (c.LdStage != LegendaryDungeonStage.DoorSelect || n[0] is < 0 or > 1 || (long)c.LdDoors[n[0]] != n[1])
            return GameAnswer.Error("cannot do this right now");
        c.LdRoom = c.LdDoors[n[0]] switch
        {
            DoorType.Monster1 or DoorType.Monster2 or DoorType.Monster3 => RoomType.Encounter,
            DoorType.Wood => RoomType.PileOfWood,
            DoorType.Stone => RoomType.PileOfRocks,
            _ => RoomType.Empty,
        };
        (c.LdStage, c.LdFloor) = (LegendaryDungeonStage.RoomReady, c.LdFloor + 1);
        return null;
    }

    /// <summary>
    /// Argument: what to do in the room (20 fight the monster, 21 escape it, 40 open the chest, 50 use
    /// the room). A fight, an escape or the room's use finishes the room; a fight answers the fight.
    /// </summary>
    private static GameAnswer? LegendaryDungeonInteract(GameCharacter c, long[] n, string[] a)
    {
        var monster = c.LdRoom == RoomType.Encounter;
        if (c.LdStage != LegendaryDungeonStage.RoomReady || (n[0] is 20 or 21) != monster || n[0] is not (20 or 21 or 50))
            return GameAnswer.Error("cannot do this right now");
        c.LdStage = LegendaryDungeonStage.RoomFinished;
        if (n[0] == 20) return GameState.Fight(c, "Legendary monster", 0, 100, answer: GameState.Write(c));
        if (n[0] == 50 && c.LdRoom == RoomType.PileOfWood) c.FortressSaved[0] += 100;
        return null;
    }

    /// <summary>A finished room is left for the next two doors.</summary>
    private static GameAnswer? LegendaryDungeonNextDoors(GameCharacter c, long[] n, string[] a)
    {
        if (c.LdStage is not (LegendaryDungeonStage.RoomFinished or LegendaryDungeonStage.RoomSpecial or LegendaryDungeonStage.RoomReady))
            return GameAnswer.Error("cannot do this right now");
        (c.LdStage, c.LdRoom) = (LegendaryDungeonStage.DoorSelect, RoomType.Unknown);
        return null;
    }

    /// <summary>Arguments: bag slot, shop (1 weapon shop). The item's sell price is paid.</summary>
    private static GameAnswer? Sell(GameCharacter c, long[] n, string[] a)
    {
        if (c.BagAt((int)n[0]) is not { } item) return GameAnswer.Error("cannot do this right now");
        c.Bag[(int)n[0]] = null;
        c.Silver += item[Item.RecSellPrice];
        return null;
    }

    /// <summary>Arguments: shop (1 weapon shop), shop slot, bag slot. The price is the item's price field.</summary>
    private static GameAnswer? BuyShop(GameCharacter c, long[] n, string[] a)
    {
        var shop = n[0] != 0 ? c.WeaponShop : c.CharmShop;
        var (slot, target) = ((int)n[1], (int)n[2]);
        if (slot < 0 || slot >= shop.Count || target < 0 || target >= c.BagSize) return GameAnswer.Error("cannot do this right now");
        if (c.BagAt(target) is not null) return GameAnswer.Error("need free backpack slot");
        var item = shop[slot];
        if (c.Silver < item[Item.RecSellPrice]) return GameAnswer.Error("need more gold");
        c.Silver -= item[Item.RecSellPrice];
        while (c.Bag.Count <= target) c.Bag.Add(null);
        c.Bag[target] = item;
        shop[slot] = GameItems.Shop((ItemType)item[Item.RecType], 1)[0];
        return null;
    }

    /// <summary>Arguments: bag slot, item type, target type (0: the item's own slot). The worn item goes into the bag slot.</summary>
    private static GameAnswer? Equip(GameCharacter c, long[] n, string[] a)
    {
        if (c.BagAt((int)n[0]) is not { } item) return GameAnswer.Error("cannot do this right now");
        // A used mannequin item unlocks the mannequin.
        if (item[Item.RecType] == (long)ItemType.Mannequin && c.Mannequin is null)
        {
            (c.Bag[(int)n[0]], c.Mannequin) = (null, []);
            return null;
        }
        var type = n.Length > 2 && n[2] != 0 ? (ItemType)n[2] : (ItemType)item[Item.RecType];
        if (type.EquipPosition() is not { } pos) return GameAnswer.Error("cannot do this right now");
        // A gem goes into the socket of the worn item of the target type; a gem already set there is lost.
        if (item[Item.RecType] == (long)ItemType.Gem)
        {
            if (!c.Equipment.TryGetValue(pos, out var worn) || worn[Item.RecSocket] < 1) return GameAnswer.Error("cannot do this right now");
            (worn[Item.RecSocket], worn[Item.RecGemValue], c.Bag[(int)n[0]]) = (item[Item.RecModel], item[Item.RecGemValue], null);
            return null;
        }
        c.Bag[(int)n[0]] = c.Equipment.GetValueOrDefault(pos);
        c.Equipment[pos] = item;
        return null;
    }

    /// <summary>Arguments: bag slot, item type, mannequin slot. The item the mannequin wore there goes into the bag slot.</summary>
    private static GameAnswer? EquipMannequin(GameCharacter c, long[] n, string[] a)
    {
        if (c.Mannequin is not { } mannequin || c.BagAt((int)n[0]) is not { } item
            || ((ItemType)item[Item.RecType]).EquipPosition() != (ItemEquipPos)n[2])
            return GameAnswer.Error("cannot do this right now");
        c.Bag[(int)n[0]] = mannequin.GetValueOrDefault((ItemEquipPos)n[2]);
        mannequin[(ItemEquipPos)n[2]] = item;
        return null;
    }

    /// <summary>The witch takes items of the wanted kind.</summary>
    private static GameAnswer? WitchDrop(GameCharacter c, long[] n, string[] a)
    {
        if (c.BagAt((int)n[0]) is not { } item || item[Item.RecType] != (long)c.WitchWanted) return GameAnswer.Error("cannot do this right now");
        c.Bag[(int)n[0]] = null;
        c.WitchCollected++;
        return null;
    }

    /// <summary>Arguments: inventory, slot. Puts the slot's enchantment on the worn item, for the witch's price.</summary>
    private static GameAnswer? WitchEnchant(GameCharacter c, long[] n, string[] a)
    {
        var pos = (ItemEquipPos)n[1];
        if (!Witch.SlotEnchantments.TryGetValue(pos, out var enchantment) || !c.Equipment.TryGetValue(pos, out var item))
            return GameAnswer.Error("cannot do this right now");
        if (c.Silver < GameState.Witch(c)[Witch.DataEnchantPrice]) return GameAnswer.Error("need more gold");
        c.Silver -= GameState.Witch(c)[Witch.DataEnchantPrice];
        item[Item.RecEnchantment] = (long)enchantment;
        return null;
    }

    /// <summary>Arguments: BlacksmithCommandType, bag slot. Dismantling gives the item's DismantleReward.</summary>
    private static GameAnswer? Blacksmith(GameCharacter c, long[] n, string[] a)
    {
        if ((BlacksmithCommandType)n[0] != BlacksmithCommandType.Disenchant) return null;
        if (c.BagAt((int)n[1]) is not { } item || c.DismantleLeft < 1) return GameAnswer.Error("no more dismantle today");
        var reward = new Item(item).DismantleReward();
        c.Bag[(int)n[1]] = null;
        c.DismantleLeft--;
        (c.Metal, c.Arcane) = (c.Metal + (long)reward.Metal, c.Arcane + (long)reward.Arcane);
        return null;
    }

    /// <summary>Arguments: inventory, slot, levels. Costs the item's UpgradeCosts in metal and arcane.</summary>
    private static GameAnswer? ItemUpgrade(GameCharacter c, long[] n, string[] a)
    {
        if ((EquipmentInventory)n[0] != EquipmentInventory.Player) return null;
        if (!c.Equipment.TryGetValue((ItemEquipPos)n[1], out var item) || new Item(item).UpgradeCosts() is not { } cost)
            return GameAnswer.Error("cannot do this right now");
        if (c.Metal < (long)cost.Metal || c.Arcane < (long)cost.Arcane) return GameAnswer.Error("cannot do this right now");
        (c.Metal, c.Arcane) = (c.Metal - (long)cost.Metal, c.Arcane - (long)cost.Arcane);
        item[Item.RecFlags] += Item.UpgradeCountFactor * Math.Max(1, n[2]);
        return null;
    }

    /// <summary>Argument: 1 the daily chests (5 catalysts each), 0 the battle reward chests (1000 gold each).</summary>
    private static GameAnswer? WorldBossOpenChest(GameCharacter c, long[] n, string[] a)
    {
        if (!c.WbJoined) return GameAnswer.Error("cannot do this right now");
        if (n[0] == 1)
        {
            c.WbCatalysts += 5 * c.WbDailyChests.Sum();
            Array.Clear(c.WbDailyChests);
        }
        else
        {
            c.Silver += 1000_00 * c.WbBattleChests;
            c.WbBattleChests = 0;
        }
        return null;
    }

    /// <summary>Argument: catalysts paid. A catapult lasts an hour a catalyst.</summary>
    private static GameAnswer? WorldBossBuyCatapult(GameCharacter c, long[] n, string[] a)
    {
        if (!c.WbJoined || n[0] < 1 || n[0] > c.WbCatalysts || c.WbCatapultBreaks > Now) return GameAnswer.Error("cannot do this right now");
        c.WbCatalysts -= n[0];
        c.WbCatapultBreaks = Now + 3600 * n[0];
        return null;
    }

    /// <summary>Argument: mount. Leased for 14 days at its price (gold and mushrooms).</summary>
    private static GameAnswer? LeaseMount(GameCharacter c, long[] n, string[] a)
    {
        if (!Enum.IsDefined((Mount)n[0])) return GameAnswer.Error("cannot do this right now");
        var (gold, mushrooms) = ((Mount)n[0]).Price();
        if (c.Silver < (long)(gold * 100)) return GameAnswer.Error("need more gold");
        if (c.Mushrooms < mushrooms) return GameAnswer.Error("need more coins");
        (c.Silver, c.Mushrooms) = (c.Silver - (long)(gold * 100), c.Mushrooms - mushrooms);
        c.Mount = (int)n[0];
        c.MountEnd = Math.Max(c.MountEnd, Now) + 14 * 86400;
        return null;
    }

    /// <summary>Argument: FortressResourceType as the program sends it (1 wood, 2 stone, 4 experience): the building's stock goes to storage.</summary>
    private static GameAnswer? FortressGather(GameCharacter c, long[] n, string[] a)
    {
        var i = (FortressResourceType)n[0] switch { FortressResourceType.Wood => 0, FortressResourceType.Stone => 1, FortressResourceType.Experience => 2, _ => -1 };
        if (i < 0) return GameAnswer.Error("cannot do this right now");
        if (i < 2) c.FortressSaved[i] += c.FortressInBuilding[i];
        else c.Experience += c.FortressInBuilding[i];
        c.FortressInBuilding[i] = 0;
        c.FortressResourceTime = Now;
        return null;
    }

    /// <summary>Arguments: unit, count. Each unit costs the unitprice the state announces (silver 100 gold, wood 50, stone 50).</summary>
    private static GameAnswer? TrainUnits(GameCharacter c, long[] n, string[] a)
    {
        if (n[0] is < 1 or > 3 || n[1] < 1 || c.FortressUnitCount[n[0] - 1] + n[1] > 20) return GameAnswer.Error("cannot do this right now");
        return Pay(c, 100_00 * n[1], 50 * n[1], 50 * n[1]) ?? Add(() => c.FortressUnitCount[n[0] - 1] += (int)n[1]);
    }

    /// <summary>Argument: unit. An upgrade costs the upgradeprice the state announces (silver 500 gold, wood 200, stone 200).</summary>
    private static GameAnswer? UpgradeUnit(GameCharacter c, long[] n, string[] a) =>
        n[0] is < 1 or > 3 ? GameAnswer.Error("cannot do this right now") : Pay(c, 500_00, 200, 200) ?? Add(() => c.FortressUnitLevel[n[0] - 1]++);

    private static GameAnswer? Pay(GameCharacter c, long silver, long wood, long stone)
    {
        if (c.Silver < silver) return GameAnswer.Error("need more gold");
        if (c.FortressSaved[0] < wood || c.FortressSaved[1] < stone) return GameAnswer.Error("cannot do this right now");
        (c.Silver, c.FortressSaved[0], c.FortressSaved[1]) = (c.Silver - silver, c.FortressSaved[0] - wood, c.FortressSaved[1] - stone);
        return null;
    }

    private static GameAnswer? Add(Action change)
    {
        change();
        return null;
    }

    /// <summary>Arguments: building + 1, mushroom. One building at a time; an hour, or at once with a mushroom.</summary>
    private static GameAnswer? FortressBuildStart(GameCharacter c, long[] n, string[] a)
    {
        if (c.FortressUpgrade != 0) return GameAnswer.Error("cannot build more then one building at once");
        if (n[0] < 1 || n[0] > c.FortressLevels.Length) return GameAnswer.Error("cannot do this right now");
        var price = 1000_00L * n[0];
        if (c.Silver < price) return GameAnswer.Error("need more gold");
        if (c.FortressSaved[0] < 100 || c.FortressSaved[1] < 100) return GameAnswer.Error("cannot do this right now");
        (c.Silver, c.FortressSaved[0], c.FortressSaved[1]) = (c.Silver - price, c.FortressSaved[0] - 100, c.FortressSaved[1] - 100);
        (c.FortressUpgrade, c.FortressUpgradeBegan, c.FortressUpgradeFinish) = ((int)n[0], Now, Now + 3600);
        return null;
    }

    private static GameAnswer? FortressBuildFinish(GameCharacter c, long[] n, string[] a)
    {
        if (c.FortressUpgrade != n[0]) return GameAnswer.Error("cannot do this right now");
        if (c.FortressUpgradeFinish > Now && !(n[1] != 0 && c.Mushrooms > 0)) return GameAnswer.Error("cannot do this right now");
        if (c.FortressUpgradeFinish > Now) c.Mushrooms--;
        c.FortressLevels[c.FortressUpgrade - 1]++;
        (c.FortressUpgrade, c.FortressUpgradeBegan, c.FortressUpgradeFinish) = (0, 0, 0);
        return null;
    }

    /// <summary>A finished gem search puts a gem into the bag; gemstonebackpackslot names the slot.</summary>
    private static GameAnswer? GemSearchFinish(GameCharacter c, long[] n, string[] a)
    {
        if (c.GemSearchFinish == 0 || (c.GemSearchFinish > Now && n[0] == 0)) return GameAnswer.Error("cannot do this right now");
        var gem = GameItems.Empty();
        (gem[Item.RecType], gem[Item.RecModel], gem[Item.RecGemValue]) = ((long)ItemType.Gem, 10, 20);
        var slot = c.AddToBag(gem);
        if (slot < 0) return GameAnswer.Error("need free backpack slot");
        c.GemSearchFinish = 0;
        return GameState.Write(c).Add("gemstonebackpackslot", slot);
    }

    /// <summary>Argument: pet index (1-100). A fed pet takes a fruit of its element.</summary>
    private static GameAnswer? FeedPet(GameCharacter c, long[] n, string[] a)
    {
        var i = (int)n[0] - 1;
        if (i < 0 || i >= c.Pets.Length || c.Pets[i] == 0) return GameAnswer.Error("cannot do this right now");
        var element = i / 20;
        if (c.Fruits[element] < 1) return GameAnswer.Error("cannot do this right now");
        c.Fruits[element]--;
        c.PetsFed[i]++;
        c.Pets[i]++;
        return null;
    }
}
