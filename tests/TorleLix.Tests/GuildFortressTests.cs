using TorleLix.Common;

namespace TorleLix.Tests;

/// <summary>Fortress, underworld, guild, pets, and the fight simulator.</summary>
public class GuildFortressTests
{
    private static IEnumerable<ReceivedCommandView> Sent(string user, string name) =>
        Harness.StandIn.Game.Received.ToList().Where(c => c.Character == user && c.Name == name)
            .Select(c => new ReceivedCommandView(c.Name, c.Args));

    private sealed record ReceivedCommandView(string Name, string[] Args);

    [Fact]
    public void Fortress_gathers_wood_and_stone_into_storage_and_starts_a_building_upgrade()
    {
        var acc = Harness.LoginNewAccount("fortressgather");
        acc.Settings["FORTRESS.GATHER"] = "Wood, Stone, Experience";
        acc.Settings["FORTRESS.UPGRADE.BUILDING"] = "1";
        var character = Harness.StandIn.Game.Characters["fortressgather"];

        acc.Taskers.Fortress.CollectResources();

        Assert.Equal(["1", "2", "4"], Sent("fortressgather", "FortressGather").Select(c => c.Args[0]));
        Assert.Equal([1200, 1200], character.FortressSaved);
        Assert.Equal(0, character.FortressInBuilding[2]); // the academy's experience went to the character
        Assert.Equal(1200, acc.Fortress.Resources[FortressResourceType.Wood].Saved);
        Assert.Equal(1200, acc.Fortress.Resources[FortressResourceType.Stone].Saved);
        Assert.Contains(acc.Log.GetEntries(), e => e.Entry == "Wood gathered: " + 200.Pretty());
        Assert.Empty(Sent("fortressgather", "FortressGemStoneFinish")); // no search is running

        acc.Taskers.Fortress.DoBuildingUpgrade();

        // The lowest, cheapest building whose prerequisites are met; the server id is its type + 1.
        Assert.Single(Sent("fortressgather", "FortressBuildStart"));
        Assert.Equal((int)FortressBuildingType.Guild + 1, character.FortressUpgrade);
        Assert.Equal(FortressBuildingType.Guild, acc.Fortress.CurrentBuildingUpgrade);
    }

    [Fact]
    public void Fortress_trains_the_free_soldier_slots_and_upgrades_the_soldiers_for_their_price()
    {
        var acc = Harness.LoginNewAccount("fortressunits");
        acc.Settings["FORTRESS.BUILD.SOLDIER"] = "1";
        acc.Settings["FORTRESS.UPGRADE.SOLDIER"] = "1";
        var character = Harness.StandIn.Game.Characters["fortressunits"];

        acc.Taskers.Fortress.DoUnitTraining();
        acc.Taskers.Fortress.DoUnitUpgrade();

        // 10 of 20 soldiers: 10 more at 50 wood and stone each, then one upgrade at 200 each.
        Assert.Equal(["1", "10"], Assert.Single(Sent("fortressunits", "FortressBuildUnitStart")).Args);
        Assert.Equal(["1"], Assert.Single(Sent("fortressunits", "FortressUpgradeUnit")).Args);
        Assert.Equal([20, 6], [character.FortressUnitCount[0], character.FortressUnitLevel[0]]);
        Assert.Equal([300L, 300L], character.FortressSaved);
        Assert.Equal(20, acc.Fortress.Units[FortressUnitType.Soldier].Count);
        Assert.Equal(6, acc.Fortress.Units[FortressUnitType.Soldier].Level);
        Assert.Equal(300, acc.Fortress.Resources[FortressResourceType.Wood].Saved);
    }

    [Fact]
    public void Fortress_attack_looks_up_the_opponent_on_offer_and_sends_the_advised_soldiers()
    {
        Harness.EnsureStarted();
        var game = Harness.StandIn.Game;
        var target = game.AddCharacter("fortresstarget", "pass"); // not an account of the bot
        (target.FortressUnitCount[1], target.FortressUnitCount[2]) = (2, 4);
        var character = game.AddCharacter("fortressattack", "pass");
        character.FortressEnemy = target.PlayerId;
        var acc = Harness.LoginNewAccount("fortressattack");
        acc.Settings["FORTRESS.ATTACKS"] = "1";
        acc.Settings["FORTRESS.ATTACK.TYPE"] = nameof(FortressAttackType.Normal);
        acc.Settings["FORTRESS.ATTACK.MIN_START_SOLDIERS"] = "0";
        acc.Settings["FORTRESS.ATTACK.MAX_SOLDIERS"] = "100";
        acc.Settings["FORTRESS.ATTACK.LOOSE_WITH_ONE.MIN"] = "10"; // its feature is off, so the limit does not hold

        acc.Taskers.Fortress.DoAttack();

        // The defenders (4 archers, 2 mages) call for 6 of the 10 soldiers; the loot is a tenth of 1000.
        Assert.Equal([target.PlayerId.ToString()], Assert.Single(Sent("fortressattack", "Character")).Args);
        Assert.Equal(["6"], Assert.Single(Sent("fortressattack", "FortressStartPlayerFight")).Args);
        Assert.Equal([1100L, 1100L, 900L], [character.FortressSaved[0], character.FortressSaved[1], target.FortressSaved[0]]);
        Assert.Equal(4, acc.Fortress.Units[FortressUnitType.Soldier].Count);
        Assert.Equal(1100, acc.Fortress.Resources[FortressResourceType.Wood].Saved);
    }

    [Fact]
    public void Fortress_attack_spares_an_account_of_the_bot_and_asks_for_a_new_opponent()
    {
        Harness.EnsureStarted();
        var own = Harness.LoginNewAccount("fortressownacc");
        var character = Harness.StandIn.Game.AddCharacter("fortressspare", "pass");
        character.FortressEnemy = Harness.StandIn.Game.Characters["fortressownacc"].PlayerId;
        var acc = Harness.LoginNewAccount("fortressspare");
        acc.Settings["FORTRESS.ATTACKS"] = "1";
        acc.Settings["FORTRESS.ATTACK.TYPE"] = nameof(FortressAttackType.Normal);
        acc.Settings["FORTRESS.ATTACK.MIN_START_SOLDIERS"] = "0";

        acc.Taskers.Fortress.DoAttack();

        Assert.Empty(Sent("fortressspare", "FortressStartPlayerFight"));
        Assert.Equal(["0", "0"], Assert.Single(Sent("fortressspare", "FortressRerollEnemy")).Args);
        Assert.NotEqual(Harness.StandIn.Game.Characters[own.Name].PlayerId, character.FortressEnemy);
        Assert.Equal(character.FortressEnemy, acc.Fortress.FortressNextEnemyId);
    }

    [Fact]
    public void Fortress_gem_search_of_a_started_account_takes_the_found_gem_and_starts_the_next_search()
    {
        var acc = Harness.LoginNewAccount("fortressgems");
        acc.Settings["FORTRESS.GEMS"] = "1";
        acc.Settings["FORTRESS.GEMS.LONG_GUARD"] = "1";
        var character = Harness.StandIn.Game.Characters["fortressgems"];
        character.GemSearchFinish = GameCharacterNow() - 60; // the last search is done

        acc.start(); // the search runs only in a started account's cycle
        var started = SpinWait.SpinUntil(() => Sent("fortressgems", "FortressGemStoneStart").Any(), TimeSpan.FromSeconds(60));
        acc.stop();

        Assert.True(started, "no new gem search");
        Assert.Equal(["0"], Assert.Single(Sent("fortressgems", "FortressGemStoneFinish")).Args);
        Assert.Contains(character.Bag, i => i is not null && i[Item.RecType] == (long)ItemType.Gem);
        Assert.Contains(acc.Bag.Snapshot(), i => i is Gem { GemIdentifier: 10, Value: 20 });
        Assert.True(character.GemSearchFinish > GameCharacterNow());
        Assert.Equal([900L, 900L], character.FortressSaved);
    }

    [Fact]
    public void Pets_are_fed_with_the_fruits_of_their_element()
    {
        var acc = Harness.LoginNewAccount("petfeeder");
        acc.Settings["PETS.FEED"] = nameof(PetFeedMode.LowestLevel);
        var character = Harness.StandIn.Game.Characters["petfeeder"];

        acc.Taskers.Pet.DoFeedPets();

        // The one pet (shadow, level 10) eats until its bowl (3 a day) is full.
        Assert.Equal(3, Sent("petfeeder", "FeedPet").Count());
        Assert.Equal(13, character.Pets[0]);
        Assert.Equal(0, character.Fruits[0]);
        Assert.Equal(13, acc.PetCollection.Pets[0].Level);
        Assert.Equal(0, acc.PetCollection.Fruits[PetClass.Shadow]);
    }

    [Fact]
    public void Pet_arena_of_a_started_account_fights_the_opponent_with_a_habitat_stronger_than_its_pets()
    {
        Harness.EnsureStarted();
        var character = Harness.StandIn.Game.AddCharacter("petarena", "pass");
        character.Pets[20] = 3; // a light pet of level 3; the opponent's pets total 5, the shadow pet 10
        var acc = Harness.LoginNewAccount("petarena");
        acc.Settings["PETS.ARENA"] = "1";

        acc.start(); // the arena fights only in a started account's cycle
        var fought = SpinWait.SpinUntil(() => Sent("petarena", "PetPVPFight").Any(), TimeSpan.FromSeconds(60));
        acc.stop();

        Assert.True(fought, "no pet arena fight");
        Assert.Equal(["7", "1"], Assert.Single(Sent("petarena", "PetPVPFight")).Args);
        Assert.Equal([1L, 0L], character.PetFightsDone[..2]);
        Assert.True(acc.PetCollection.FightsDone[PetClass.Shadow]);
        Assert.True(acc.PetCollection.NextFreeFight > DateTime.Now);
    }

    [Fact]
    public void Juice_is_pressed_from_the_fruits_above_the_kept_ones_and_the_potions_stored()
    {
        Harness.EnsureStarted();
        var character = Harness.StandIn.Game.AddCharacter("petjuice", "pass");
        character.WitchEnchantments = Witch.SlotEnchantments.Values.Aggregate(0L, (s, e) => s | (long)e);
        character.Fruits[0] = 25;
        var acc = Harness.LoginNewAccount("petjuice");
        acc.Settings["JUICE"] = "1";
        acc.Settings["JUICE.MIN.SHADOW"] = "5";
        acc.Settings["JUICE.SHADOW"] = nameof(JuiceBehaviour.AlwaysStore);

        acc.Taskers.Pet.DoJuiceProduction();

        // 20 spare shadow fruits make two potions; the other elements (3 fruits) make none.
        Assert.Equal([["1"], ["1"]], Sent("petjuice", "ProduceJuice").Select(c => c.Args));
        Assert.Equal(5, character.Fruits[0]);
        Assert.Equal(5, acc.PetCollection.Fruits[PetClass.Shadow]);
        Assert.Equal(2, acc.Bag.Snapshot().Count(i => i is Potion { PotionType: PotionType.Strength, PotionSize: PotionSize.Large }));
    }

    [Fact]
    public void Juice_meant_for_sale_is_sold_from_the_slot_it_landed_in()
    {
        Harness.EnsureStarted();
        var character = Harness.StandIn.Game.AddCharacter("petjuicesell", "pass");
        character.WitchEnchantments = Witch.SlotEnchantments.Values.Aggregate(0L, (s, e) => s | (long)e);
        character.Fruits[3] = 13;
        var acc = Harness.LoginNewAccount("petjuicesell");
        acc.Settings["JUICE"] = "1";
        acc.Settings["JUICE.MIN.FIRE"] = "0";
        acc.Settings["JUICE.FIRE"] = nameof(JuiceBehaviour.AlwaysSell);

        acc.Taskers.Pet.DoJuiceProduction();

        // The bag holds three items, so the potion lands in slot 3 and is sold from there.
        Assert.Equal(["4"], Assert.Single(Sent("petjuicesell", "ProduceJuice")).Args);
        Assert.Equal("3", Assert.Single(Sent("petjuicesell", "Sell")).Args[0]);
        Assert.DoesNotContain(character.Bag, i => i is not null && i[Item.RecType] == (long)ItemType.Potion);
        Assert.Equal(3, character.Fruits[3]);
    }

    [Fact]
    public void Hatched_pet_and_the_pet_nest_are_unlocked()
    {
        Harness.EnsureStarted();
        var character = Harness.StandIn.Game.AddCharacter("petunlock", "pass");
        character.Unlockable.AddRange([((int)UnlockableFeatureType.PetNest, 0), ((int)UnlockableFeatureType.Pet, 20)]);
        var acc = Harness.LoginNewAccount("petunlock");
        acc.Settings["PETS.EGGS"] = "1";

        acc.Taskers.Pet.UnlockPetFeature();

        Assert.Equal([["2", "0"], ["1", "20"]], Sent("petunlock", "UnlockFeature").Select(c => c.Args));
        Assert.True(character.PetNest);
        Assert.Equal(1, character.Pets[20]); // the first light pet
        Assert.Equal(1, acc.PetCollection.Pets[20].Level);
        Assert.Empty(acc.UnlockableFeatures);
    }

    private static long GameCharacterNow() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>
    /// Worked by hand: two level-10 warriors, strength 100 each, weapon 22-22 (as a pet-dungeon
    /// monster of level 10 gets it), armor 500, no luck. Damage factor 1 + max(50, 100 - 50) / 10 = 6,
    /// halved by armor (500 / 10 / 100 = 0.5, the warrior cap): 66 a hit, raised by rage (6 + hit
    /// number) / 6 with the hit number shared by both sides. The monster (reaction 1) strikes first:
    /// its hits 1, 3, 5, .. deal 77, 99, 121, 143, 165, 187, 209 (the pet's 1000 life ends at hit 13),
    /// the pet's hits 2, 4, .. deal 88, 110, 132, 154, 176, 198: 858 after hit 12. So a monster with
    /// 858 life always loses, one with 859 always wins.
    /// </summary>
    [Theory]
    [InlineData(858, 1)]
    [InlineData(859, 0)]
    public void Fight_simulator_matches_a_fight_worked_out_by_hand(long monsterLife, decimal winRatio)
    {
        var acc = Harness.LoginNewAccount($"fightsimpet{monsterLife}"); // one account a case
        var pet = new Pet(acc.PetCollection, 1) { Level = 10, Class = ClassType.Warrior, Strength = 100, Health = 1000 };
        var monster = new Monster(ClassType.Warrior, 10, 100, 0, 0, 0, 0, monsterLife, 22, 22, 500, "hand") { Reaction = 1 };

        var result = new FightSimulator().SimulatePetDungeon(pet, monster, new FightSimulationOptions(200, 0, false));

        Assert.Equal(winRatio, result.WinRatio);
        Assert.Equal(200, result.Iterations);
    }

    [Fact]
    public void Guild_hydra_takes_the_free_battle_of_the_day()
    {
        Harness.EnsureStarted();
        var game = Harness.StandIn.Game;
        var character = game.AddCharacter("guildhydra", "pass");
        game.AddGuild("GuildHydraGuild", character);
        var acc = Harness.LoginNewAccount("guildhydra");
        acc.Settings["GUILD.HYDRA"] = "1";

        acc.Taskers.Guild.DoHydraFights();

        var fight = Assert.Single(Sent("guildhydra", "AttackHydra"));
        Assert.Equal(["0"], fight.Args);
        Assert.Equal(1, character.Guild!.MemberOf(character)!.PetBattles);
        Assert.Equal(1, acc.GuildRemainingPetBattles);
        Assert.True(acc.GuildNextFreePetBattle > DateTime.Now);
        Assert.Contains(acc.Log.GetEntries(), e => e.Entry == "Hydra attacked. Life before: 100, damage: 100, life left: 0");
    }

    [Fact]
    public void Guild_chat_messages_and_whispers_are_kept_and_stored_in_the_database()
    {
        Harness.EnsureStarted();
        var store = GlobalSettings.Settings.StoreGuildMessages;
        GlobalSettings.Settings.StoreGuildMessages = true;
        try { ChatAndStore(); }
        finally { GlobalSettings.Settings.StoreGuildMessages = store; }
    }

    private static void ChatAndStore()
    {
        var game = Harness.StandIn.Game;
        var (me, mate) = (game.AddCharacter("guildchat", "pass"), game.AddCharacter("guildchatmate", "pass"));
        var stand = game.AddGuild("GuildChatGuild", me, mate);
        stand.Chat.Add("10:00 guildchatmate:§ hello guild");
        var acc = Harness.LoginNewAccount("guildchat");
        var guild = acc.Guild!;

        Assert.NotNull(guild.send(acc, "hi / all"));
        Assert.NotNull(guild.send(acc, "/w guildchatmate psst"));

        Assert.Contains(Sent("guildchat", "GroupChat"), c => string.Join("/", c.Args) == "hi / all");
        Assert.Equal(["guildchatmate", "psst"], Assert.Single(Sent("guildchat", "ChatWhisper")).Args);
        Assert.Contains(guild.Messages!, m => m.Author == "guildchatmate" && m.Message == "hello guild");
        Assert.Contains(guild.Messages!, m => m.Author == "guildchat" && m.Message == "hi / all");
        Assert.Contains(guild.Messages!, m => m is WhisperMessage { Message: var w } && w.EndsWith("guildchatmate: psst"));

        Guild.save();
        var stored = TorleLix.Utilities.DatabaseManager.LoadGuildMessages(guild);
        Assert.Contains(stored, m => m.Author == "guildchatmate" && m.Message == "hello guild");
        Assert.Contains(stored, m => m.Author == "guildchat" && m.Message == "hi / all");
        Assert.Contains(stored, m => m is WhisperMessage { Message: var w } && w.EndsWith("guildchatmate: psst"));
    }

    [Fact]
    public void Underworld_gathers_souls_and_gold_from_its_buildings()
    {
        Harness.EnsureStarted();
        var character = Harness.StandIn.Game.AddCharacter("underworldgather", "pass");
        character.FortressLevels[(int)FortressBuildingType.GemMine] = 10; // the underworld opens with it
        character.Underworld = new TorleLix.Stubs.GameUnderworld();
        var acc = Harness.LoginNewAccount("underworldgather");
        acc.Settings["UNDERWORLD.GATHER"] = "Souls, Gold";
        var silver = character.Silver;

        Assert.True(acc.Underworld.IsEnabled);
        Assert.Equal(5, acc.Underworld.Buildings[UnderworldBuildingType.HeartOfDarkness].Level);
        acc.Taskers.Underworld.CollectResources();

        Assert.Equal(["1"], Assert.Single(Sent("underworldgather", "UnderworldGather"), c => c.Args[0] == "1").Args);
        Assert.Single(Sent("underworldgather", "UnderworldGather"), c => c.Args[0] == "2");
        Assert.Equal(300, character.Underworld.SavedSouls);
        Assert.Equal(silver + 500_00, character.Silver);
        Assert.Equal(0, acc.Underworld.Resources[UnderworldResourceType.Souls].InBuilding);
        Assert.Equal(300, acc.Underworld.Resources[UnderworldResourceType.Souls].Saved);
        Assert.Equal((silver + 500_00) / 100.0, acc.Gold);
    }

    [Fact]
    public void Underworld_gathers_the_souls_a_building_upgrade_needs_then_upgrades_a_unit_with_the_rest()
    {
        Harness.EnsureStarted();
        var character = Harness.StandIn.Game.AddCharacter("underworldupgrade", "pass");
        character.FortressLevels[(int)FortressBuildingType.GemMine] = 10;
        var underworld = character.Underworld = new TorleLix.Stubs.GameUnderworld();
        var acc = Harness.LoginNewAccount("underworldupgrade");
        acc.Settings["UNDERWORLD.UPGRADE.BUILDING"] = "1";
        acc.Settings["UNDERWORLD.BUILDING_ORDER"] = nameof(BuildingOrder.Even);
        acc.Settings["UNDERWORLD.UPGRADE.GOBLIN"] = "1";
        acc.Settings["UNDERWORLD.UPGRADE.KEEP_SOULS"] = "0";

        acc.Taskers.Underworld.DoBuildingUpgrade();
        acc.Taskers.Underworld.DoUnitUpgrades();

        // The goblin pit (level 1, first of the cheapest) costs 200 souls: the 300 in the extractor
        // are gathered first; the 100 left pay one goblin upgrade.
        Assert.Equal(["1"], Assert.Single(Sent("underworldupgrade", "UnderworldGather")).Args);
        Assert.Equal(["5", "0"], Assert.Single(Sent("underworldupgrade", "UnderworldBuildStart")).Args);
        Assert.Equal(["1"], Assert.Single(Sent("underworldupgrade", "UnderworldUpgradeUnit")).Args);
        Assert.Equal((int)UnderworldBuildingType.GoblinPit, underworld.Upgrade);
        Assert.Equal([11, 1, 0], [underworld.UnitLevel[0], underworld.UnitUpgrades[0], (int)underworld.SavedSouls]);
        Assert.Equal(UnderworldBuildingType.GoblinPit, acc.Underworld.BuildingUpgrade);
        Assert.Equal(11, acc.Underworld.Units[UnderworldUnitType.Goblin].Level);
        Assert.Equal(0, acc.Underworld.Resources[UnderworldResourceType.Souls].Saved);
    }

    [Fact]
    public void Underworld_unit_upgrades_take_the_least_upgraded_type_first_and_keep_the_souls_asked_for()
    {
        Harness.EnsureStarted();
        var character = Harness.StandIn.Game.AddCharacter("underworldunits", "pass");
        character.FortressLevels[(int)FortressBuildingType.GemMine] = 10;
        var underworld = character.Underworld = new TorleLix.Stubs.GameUnderworld { SavedSouls = 300 };
        var acc = Harness.LoginNewAccount("underworldunits");
        acc.Settings["UNDERWORLD.UPGRADE.GOBLIN"] = "1";
        acc.Settings["UNDERWORLD.UPGRADE.TROLL"] = "1";
        acc.Settings["UNDERWORLD.UPGRADE.KEEP_SOULS"] = "100";

        acc.Taskers.Underworld.DoUnitUpgrades();

        // 100 souls an upgrade: goblin, then the troll (fewer upgrades), then 100 would leave 0 < 100.
        Assert.Equal([["1"], ["2"]], Sent("underworldunits", "UnderworldUpgradeUnit").Select(c => c.Args));
        Assert.Equal([1, 1, 0], underworld.UnitUpgrades);
        Assert.Equal(100, acc.Underworld.Resources[UnderworldResourceType.Souls].Saved);
    }

    [Fact]
    public void Underworld_lures_the_favourite_hero_looked_up_by_name()
    {
        Harness.EnsureStarted();
        var game = Harness.StandIn.Game;
        var hero = game.AddCharacter("underworldhero", "pass");
        var character = game.AddCharacter("underworldlure", "pass");
        character.FortressLevels[(int)FortressBuildingType.GemMine] = 10;
        character.Underworld = new TorleLix.Stubs.GameUnderworld();
        var acc = Harness.LoginNewAccount("underworldlure");
        acc.Settings["UNDERWORLD.ATTACKS"] = nameof(UnderworldAttackMode.Favorized);
        acc.Settings["UNDERWORLD.ATTACK.FAVORITES"] = "underworldhero";

        acc.Taskers.Underworld.DoLures();

        Assert.Equal(["underworldhero"], Assert.Single(Sent("underworldlure", "Character")).Args);
        Assert.Equal([hero.PlayerId.ToString()], Assert.Single(Sent("underworldlure", "UnderworldStartPVP")).Args);
        Assert.Equal(1, character.Underworld.LuredToday);
        Assert.Equal(1, acc.Underworld.LuredToday);
    }

    [Fact]
    public void Guild_starts_the_due_raid_and_fights_the_guild_portal_once_a_day()
    {
        Harness.EnsureStarted();
        var game = Harness.StandIn.Game;
        var character = game.AddCharacter("guildraid", "pass");
        var stand = game.AddGuild("GuildRaidGuild", character);
        var acc = Harness.LoginNewAccount("guildraid");
        acc.Settings["GUILD.RAID"] = "1";
        acc.Settings["GUILD.RAID.TIME"] = DateTime.Now.AddMinutes(-1).ToString("s");
        acc.Settings["GUILD.PORTAL"] = "1";
        acc.Settings["GUILD.MIN_WAIT"] = "0";
        acc.Settings["GUILD.MAX_WAIT"] = "0";

        acc.Taskers.Guild.StartGuildAttacks();
        // The first call draws the wait, which ends within the server day; the next call fights.
        acc.Taskers.Guild.FightGuildPortal();
        Assert.Empty(Sent("guildraid", "GuildPortalBattle"));
        acc.Taskers.Guild.FightGuildPortal();

        Assert.Single(Sent("guildraid", "StartRaid"));
        Assert.False(acc.Settings.StartGuildRaid);
        Assert.True(stand.NextFight > GameCharacterNow());
        Assert.Single(Sent("guildraid", "GuildPortalBattle"));
        Assert.True(stand.MemberOf(character)!.LastPortalFight > 0);
        Assert.Contains(acc.Log.GetEntries(), e => e.Entry == string.Format(TorleLix.Properties.Resources.PortalErfolg, 1, 2));
        acc.update();
        Assert.True(acc.Guild!.IsRaid);
        Assert.True(acc.HasGuildPortalFought);
    }

    [Fact]
    public void Guild_fights_of_a_started_account_sign_up_for_the_pending_attack_and_defense()
    {
        Harness.EnsureStarted();
        var game = Harness.StandIn.Game;
        var character = game.AddCharacter("guildfights", "pass");
        var stand = game.AddGuild("GuildFightsGuild", character);
        (stand.AttackedId, stand.NextFight) = (game.AddGuild("GuildFightsFoe").Id, GameCharacterNow() + 240);
        (stand.AttackingId, stand.NextDefense) = (stand.AttackedId, GameCharacterNow() + 200);
        var acc = Harness.LoginNewAccount("guildfights");
        acc.Settings["GUILD.FIGHTS"] = "1";
        acc.Settings["GUILD.MIN_WAIT"] = "0";
        acc.Settings["GUILD.MAX_WAIT"] = "0";

        acc.start(); // the sign-up runs only in a started account
        var defense = new JoinDefenseCommand().CommandName();
        var joined = SpinWait.SpinUntil(() => Sent("guildfights", defense).Any(), TimeSpan.FromSeconds(60));
        acc.stop();

        Assert.True(joined, "no defense sign-up");
        Assert.Single(Sent("guildfights", "JoinAttack"));
        Assert.Equal(11, stand.MemberOf(character)!.SignUp);
        acc.update();
        Assert.Equal(AttackState.Both, acc.AttackStatus);
    }

    [Fact]
    public void Hall_of_fame_lists_the_characters_around_a_name_ranked_by_honor()
    {
        Harness.EnsureStarted();
        var game = Harness.StandIn.Game;
        var top = game.AddCharacter("hoftop", "pass");
        top.Honor = 1_000_000;
        game.AddCharacter("hofsecond", "pass").Honor = 999_999;
        var acc = Harness.LoginNewAccount("hofsecond");

        acc.Server.HallOfFame.loadPlayerPage(false, "hofsecond");

        // Any logged-in account of the server may ask.
        Assert.Contains(Harness.StandIn.Game.Received.ToList(), c => c.Name == "HallOfFameCharacter" && c.Args[1] == "hofsecond");
        var players = acc.Server.HallOfFame.Player;
        Assert.Contains(players, p => p.Name == "hoftop" && p.Rank == 1 && p.Honor == 1_000_000);
        Assert.Contains(players, p => p.Name == "hofsecond" && p.Rank == 2 && p.Level == 100);
    }
}
