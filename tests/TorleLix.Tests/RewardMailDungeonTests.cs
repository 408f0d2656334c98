/*
 * Drives account taskers, the mailbox and dungeon entries in process against characters held by
 * Harness.StandIn's game. Each test then checks the character's state and the calls the game
 * received. Data a test adds to a character is written under a lock on that character, and
 * acc.update() picks it up before the tasker runs. Received is copied with ToArray before it is
 * searched.
 */
using TorleLix.Common;
using TorleLix.Stubs;

namespace TorleLix.Tests;

/// <summary>Rewards, mailbox, dungeons and portals, legendary dungeon.</summary>
public class RewardMailDungeonTests
{
    /// <summary>
    /// Logs in a fresh account and returns it with the game server's character of the same name, so
    /// both sides can be compared.
    /// </summary>
    private static (Account Acc, GameCharacter Char) Login(string user)
    {
        var acc = Harness.LoginNewAccount(user);
        return (acc, Harness.StandIn.Game.Characters[user]);
    }

    /// <summary>
    /// Searches a copy of every call received so far for one with this name and character.
    /// </summary>
    private static bool Received(string name, string user) =>
        Harness.StandIn.Game.Received.ToArray().Any(c => c.Name == name && c.Character == user);

    [Fact]
    public void Reward_tasker_spins_the_wheel_and_collects_reward_mail_advent_calendar_and_task_chests()
    {
        var (acc, c) = Login("rwdcollect");
        var now = GameCharacter.Now;
        // The lock on the character is held while adding data, so these writes do not interleave
        // with the game server's own use of the character.
        lock (c)
        {
            c.RewardMails.Add(new GameRewardMail(77, 10, "Gift", now - 60, now + 86400, 3, 5));
            c.AdventReward = (3, 2);
            c.DailyTasks.AddRange([new(1, 3, 3, 10), new(2, 0, 5, 20)]);
            c.DailyChests.AddRange([new(10, 3, 1), new(30, 3, 100)]);
            c.EventTasks.Add(new(3, 1, 1, 40));
            c.EventChests.Add(new(40, 3, 3));
        }
        // Reloads the character so the account sees the mail, the advent reward, the tasks and the
        // chests before any tasker runs.
        acc.update();
        var mushrooms = c.Mushrooms;

        acc.Taskers.Reward.SpinWheelOfFortune();
        acc.Taskers.Reward.OpenRewardMail();
        acc.Taskers.Reward.CollectAdventCalendar();
        acc.Taskers.Reward.CollectTaskRewards();

        Assert.Equal(1, c.WheelTurnsToday);
        Assert.Contains(acc.Log.GetEntries(), e => e.Entry.StartsWith("Turned wheel of fortune: Gold (small):"));
        Assert.Equal(2, c.RewardMails[0].Status);
        Assert.Null(c.AdventReward);
        Assert.True(c.DailyChests[0].Opened);
        Assert.False(c.DailyChests[1].Opened);
        Assert.True(c.EventChests[0].Opened);
        Assert.Equal(mushrooms + 5 + 2 + 1 + 3, c.Mushrooms);
        // The account clears its own advent reward along with the server.
        Assert.Null(acc.AdventReward);
    }

    [Fact]
    public void Web_shop_tasker_claims_the_free_mushroom_of_the_character()
    {
        var (acc, c) = Login("rwdshop");
        var hosts = Harness.StandIn.Hosts;
        // The account knows the character's SfHomeId, which keys the shop server and free article
        // tables below.
        Assert.Equal(c.SfHomeId, acc.SfHomeId);
        // Accounts take turns at the web shop (a shared gate of a minute or two).
        for (var i = 0; i < 100; i++)
        {
            // Tries up to 100 times, two seconds apart, because the shared web shop gate can make
            // this account wait its turn. The loop ends once the free article is recorded for the
            // home id.
            acc.Taskers.WebShop.ClaimFreeMushroom();
            // hosts.ShopServers serves as the lock for both tables here.
            lock (hosts.ShopServers)
                if (hosts.FreeArticleTaken.ContainsKey(c.SfHomeId))
                    break;
            Thread.Sleep(2000);
        }
        lock (hosts.ShopServers)
        {
            Assert.Equal(Harness.GameHost, hosts.ShopServers[c.SfHomeId]);
            Assert.True(hosts.FreeArticleTaken.ContainsKey(c.SfHomeId));
        }
    }

    [Fact]
    public async Task Web_shop_tasker_redeems_a_coupon_with_the_payment_string_of_the_character()
    {
        var (acc, _) = Login("rwdcoupon");
        // A payment string must exist after login, since the coupon is redeemed with it.
        Assert.NotNull(acc.PaymentString);

        Assert.True(await acc.Taskers.WebShop.RedeemCoupon("STANDIN"));

        lock (Harness.StandIn.Hosts.RedeemedCoupons)
            Assert.Contains((acc.PaymentString, "STANDIN"), Harness.StandIn.Hosts.RedeemedCoupons);
    }

    [Fact]
    public void The_wheel_pays_with_lucky_coins_after_the_free_turn_and_stops_at_the_daily_limit()
    {
        var (acc, c) = Login("rwdwheel");
        // A daily limit of 2 makes the third of the three spins do nothing.
        acc.Settings["LUCKYTURN.MAX_PER_DAY"] = "2";
        var coins = c.LuckyCoins;

        for (var i = 0; i < 3; i++)
            acc.Taskers.Reward.SpinWheelOfFortune();

        Assert.Equal(2, c.WheelTurnsToday);
        // With the first turn free, the second turn alone costs the 10 lucky coins.
        Assert.Equal(coins - 10, c.LuckyCoins);

        // Without lucky coins a spin costs a mushroom, and only when allowed.
        acc.Settings["LUCKYTURN.MAX_PER_DAY"] = "3";
        // The limit is raised to 3, but with no lucky coins left and no mushroom use allowed, the
        // spin is skipped.
        acc.Taskers.Reward.SpinWheelOfFortune();
        Assert.Equal(2, c.WheelTurnsToday);
        acc.Settings["LUCKYTURN.MUSHROOMS"] = "1";
        var mushrooms = c.Mushrooms;
        acc.Taskers.Reward.SpinWheelOfFortune();
        Assert.Equal(3, c.WheelTurnsToday);
        Assert.Equal(mushrooms - 1, c.Mushrooms);
        // Only one WheelOfFortuneEnter is sent across all spins, and the second argument of every
        // spin call is checked in order.
        var received = Harness.StandIn.Game.Received.ToArray().Where(r => r.Character == "rwdwheel").ToArray();
        Assert.Single(received, r => r.Name == "WheelOfFortuneEnter");
        Assert.Equal(["4", "2", "1"], received.Where(r => r.Name == "WheelOfFortuneSpin").Select(r => r.Args[1]));
    }

    [Fact]
    public void Claimed_and_expired_reward_mails_are_not_opened()
    {
        var (acc, c) = Login("rwdmails");
        var now = GameCharacter.Now;
        lock (c)
        {
            // Mail 1 has already expired, mail 2 already has status 2, and mail 3 is current with
            // status 1.
            c.RewardMails.Add(new GameRewardMail(1, 10, "Old", now - 7200, now - 60, 3, 1));
            c.RewardMails.Add(new GameRewardMail(2, 11, "Taken", now - 7200, now + 3600, 3, 1) { Status = 2 });
            c.RewardMails.Add(new GameRewardMail(3, 12, "New", now - 60, now + 3600, 3, 1) { Status = 1 });
        }
        acc.update();

        acc.Taskers.Reward.OpenRewardMail();

        var opened = Harness.StandIn.Game.Received.ToArray().Where(r => r.Character == "rwdmails" && r.Name == "OpenRewardsMail");
        // Only mail 3 is opened, and it then carries status 2 like the claimed one.
        Assert.Equal(["3"], opened.Select(r => r.Args[0]));
        Assert.Equal(2, c.RewardMails[2].Status);
    }

    [Fact]
    public void Mailbox_reads_a_mail_and_deletes_it()
    {
        var (acc, c) = Login("mailread");
        var mail = Assert.Single(acc.Mailbox.getMails(), m => m.Subject == "Welcome");
        Assert.False(mail.IsRead);

        mail.load();
        Assert.Equal("Welcome to the game.", mail.Message);
        // Loading the message marks the mail as read at the game server too.
        Assert.True(c.Mails.Single(m => m.Id == mail.Index).Read);

        acc.Mailbox.delete(mail);
        Assert.DoesNotContain(c.Mails, m => m.Id == mail.Index);
        Assert.DoesNotContain(acc.Mailbox.getMails(), m => m.Subject == "Welcome");
    }

    [Fact]
    public void A_guild_fight_mail_loads_the_replayed_fight_against_the_other_guild()
    {
        var (acc, c) = Login("mailguild");
        Harness.StandIn.Game.AddGuild("MailGuildOwn", c);
        // This combat log entry against MailGuildFoe shows up as a guild fight mail after update.
        lock (c) c.CombatLog.Add(new GameCombatLog(5, "MailGuildFoe", "1", 2, GameCharacter.Now - 600));
        acc.update();
        Assert.NotNull(acc.Guild);
        // The program knows the other guild already (as from the hall of fame or an attack).
        var foe = Guild.GetOrInsertGuild("MailGuildFoe", acc.Server);

        var mail = Assert.Single(acc.Mailbox.getMails(), m => m.IsGuildFightMsg);
        Assert.Equal(MessageType.WinGuildFight, mail.Type);
        // Loading replays the fight with ReliveGuildFight, using the known guild's id and the log
        // entry's 5.
        mail.load();

        Assert.Contains("MailGuildFoe", mail.Message);
        Assert.Contains(Harness.StandIn.Game.Received.ToArray(), r => r.Character == "mailguild" && r.Name == "ReliveGuildFight"
            && r.Args[0] == foe.Id.ToString() && r.Args[1] == "5");
    }

    [Fact]
    public void Deleting_read_mails_keeps_unread_ones_and_fight_logs_are_never_deleted()
    {
        var (acc, c) = Login("mailrules");
        lock (c)
        {
            // The read mail added here is removed by DeleteAll(Read), which leaves only the mail
            // with id 1.
            c.Mails.Add(new GameMail(2, "friend", "Hello", "Hi there.", GameCharacter.Now - 60) { Read = true });
            c.CombatLog.Add(new GameCombatLog(9, "SomeGuild", "0", 2, GameCharacter.Now - 600));
        }
        acc.update();

        acc.Mailbox.DeleteAll(DeleteType.Read);
        Assert.Equal([1L], c.Mails.Select(m => m.Id));

        // Deleting all empties the server's mails, but the fight log entry stays as a
        // LostGuildFight mail and no DeleteMail is sent for its id 9.
        acc.Mailbox.DeleteAll(DeleteType.All);
        Assert.Empty(c.Mails);
        Assert.Single(acc.Mailbox.getMails(), m => m.Type == MessageType.LostGuildFight);
        Assert.DoesNotContain(Harness.StandIn.Game.Received.ToArray(), r => r.Character == "mailrules" && r.Name == "DeleteMail" && r.Args[0] == "9");
    }

    [Fact]
    public void Entering_a_dungeon_and_the_portals_fights_them_at_the_stand_in()
    {
        var (acc, c) = Login("dngenter");
        var xp = c.Experience;

        // enterManual fights the dungeon at once. The server records light progress 1 and 1000
        // experience, and the account's own Progress reads 2.
        acc.DungeonCollection[DungeonType.Mines_of_Gloria]!.enterManual();
        Assert.Equal(1, c.LightProgress[1]);
        Assert.Equal(xp + 1000, c.Experience);
        Assert.Equal(2, acc.DungeonCollection[DungeonType.Mines_of_Gloria]!.Progress);

        // The portal and the class portal each reach level 1 and push their next attempt into the
        // future.
        acc.DungeonCollection[DungeonType.Portal]!.enterManual();
        Assert.Equal(1, c.PortalLevel);
        Assert.True(acc.NextPortalAttempt() > DateTime.Now);

        acc.DungeonCollection[DungeonType.Aberrations]!.enterManual();
        Assert.Equal(1, c.ClassPortalLevel);
        Assert.True(acc.NextClassPortalAttempt() > DateTime.Now);
    }

    [Fact]
    public void A_dungeon_before_its_free_attempt_costs_a_mushroom_and_a_portal_is_fought_once_a_day()
    {
        var (acc, c) = Login("dngrules");
        // A free dungeon time an hour ahead means that entering now needs a mushroom.
        lock (c) c.NextFreeDungeon = GameCharacter.Now + 3600;
        acc.update();
        var dungeon = acc.DungeonCollection[DungeonType.Desecrated_Catacombs]!;
        var mushrooms = c.Mushrooms;

        // With mushrooms not allowed, Enter returns null and the progress stays 0.
        Assert.Null(dungeon.Enter(allowMushroom: false));
        Assert.Equal(0, c.LightProgress[0]);

        dungeon.enterManual();
        Assert.Equal(1, c.LightProgress[0]);
        Assert.Equal(mushrooms - 1, c.Mushrooms);

        // The class portal is entered once. The second call returns null, and only one such entry
        // call reaches the server.
        Assert.NotNull(acc.Taskers.Dungeon.EnterClassPortalManually());
        Assert.Null(acc.Taskers.Dungeon.EnterClassPortalManually());
        Assert.Equal(1, c.ClassPortalLevel);
        Assert.Single(Harness.StandIn.Game.Received.ToArray(), r => r.Character == "dngrules" && r.Name == "EnterLightDungeon" && r.Args[0] == "32");
    }

    [Fact]
    public void The_tower_without_companion_data_is_entered_after_a_relog_at_its_next_floor()
    {
        var (acc, c) = Login("dngtower");
        // The tower's floor sits in LightProgress at its offset from Desecrated_Catacombs, and is
        // set to 4 here.
        lock (c) c.LightProgress[DungeonType.Tower - DungeonType.Desecrated_Catacombs] = 4;
        acc.update();
        var session = c.SessionId;
        Assert.Null(acc.Companions);

        // With no companion data loaded, entering the tower first logs in again, which gives a new
        // session id, and then enters floor 5.
        acc.DungeonCollection[DungeonType.Tower]!.enterManual();

        Assert.NotEqual(session, c.SessionId);
        Assert.Equal(5, c.LightProgress[DungeonType.Tower - DungeonType.Desecrated_Catacombs]);
        Assert.Contains(Harness.StandIn.Game.Received.ToArray(), r => r.Character == "dngtower" && r.Name == "EnterTower" && r.Args[0] == "5");
    }

    [Fact]
    public void The_legendary_dungeon_is_left_alone_without_a_running_event_or_when_switched_off()
    {
        var (acc, c) = Login("ldidle");
        acc.update();
        // Switched on but with no event running, the tasker only moves its next check into the
        // future.
        acc.Settings["LEGENDARY_DUNGEON"] = "1";
        acc.Taskers.LegendaryDungeon.DoLegendaryDungeon();
        Assert.True(acc.Taskers.LegendaryDungeon.NextLegendaryDungeonCheck > DateTime.Now);

        var now = GameCharacter.Now;
        // An event is running from an hour ago until tomorrow, and the setting is then switched
        // off, so the tasker must not enter.
        lock (c) (c.LdTheme, c.LdStart, c.LdEnd, c.LdClose) = (1, now - 3600, now + 86400, now + 2 * 86400);
        acc.Settings["LEGENDARY_DUNGEON"] = "0";
        acc.update();
        acc.Taskers.LegendaryDungeon.DoLegendaryDungeon();

        Assert.Equal(LegendaryDungeonStage.NotEntered, c.LdStage);
        Assert.DoesNotContain(Harness.StandIn.Game.Received.ToArray(), r => r.Character == "ldidle" && r.Name.StartsWith("LegendaryDungeon"));
    }

    [Fact]
    public void A_monster_behind_the_door_is_fought_at_full_health()
    {
        var (acc, c) = Login("ldmonster");
        var now = GameCharacter.Now;
        lock (c)
        {
            (c.LdTheme, c.LdStart, c.LdEnd, c.LdClose) = (2, now - 3600, now + 86400, now + 2 * 86400);
            c.LdDoors = [DoorType.Monster2, DoorType.Monster1];
        }
        acc.Settings["LEGENDARY_DUNGEON"] = "1";
        acc.update();

        // Three tasker runs take the dungeon from entry, through the door pick, to a finished
        // room.
        for (var i = 0; i < 3; i++)
            acc.Taskers.LegendaryDungeon.DoLegendaryDungeon();

        Assert.Equal(LegendaryDungeonStage.RoomFinished, c.LdStage);
        var sent = Harness.StandIn.Game.Received.ToArray().Where(r => r.Character == "ldmonster").ToArray();
        Assert.Contains(sent, r => r.Name == "LegendaryDungeonPickDoor" && r.Args[0] == "1");
        Assert.Contains(sent, r => r.Name == "IADungeonInteract" && r.Args[0] == "20");
    }

    [Fact]
    public void Legendary_dungeon_tasker_enters_the_event_dungeon_goes_through_a_door_and_uses_the_room()
    {
        var (acc, c) = Login("ldrun");
        var now = GameCharacter.Now;
        lock (c) (c.LdTheme, c.LdStart, c.LdEnd, c.LdClose) = (1, now - 3600, now + 86400, now + 2 * 86400);
        acc.Settings["LEGENDARY_DUNGEON"] = "1";
        acc.update();

        // Each run advances one stage: entry to door select, a door to a wood room on floor 2,
        // using the room, then back to door select.
        acc.Taskers.LegendaryDungeon.DoLegendaryDungeon();
        Assert.Equal(LegendaryDungeonStage.DoorSelect, c.LdStage);
        Assert.Equal(LegendaryDungeonStatus.DoorSelect, acc.LegendaryDungeon.GetStatus());

        acc.Taskers.LegendaryDungeon.DoLegendaryDungeon();
        Assert.Equal(LegendaryDungeonStage.RoomReady, c.LdStage);
        Assert.Equal(2, c.LdFloor);
        Assert.Equal(LegendaryDungeonStatus.Room, acc.LegendaryDungeon.GetStatus());
        Assert.Equal(RoomType.PileOfWood, c.LdRoom);
        // The saved wood is read before the room is used, to check the 100 gained.
        var wood = c.FortressSaved[0];

        acc.Taskers.LegendaryDungeon.DoLegendaryDungeon();
        Assert.Equal(LegendaryDungeonStage.RoomFinished, c.LdStage);
        Assert.Equal(wood + 100, c.FortressSaved[0]);

        acc.Taskers.LegendaryDungeon.DoLegendaryDungeon();
        Assert.Equal(LegendaryDungeonStage.DoorSelect, c.LdStage);
        Assert.Equal(LegendaryDungeonStatus.DoorSelect, acc.LegendaryDungeon.GetStatus());
    }
}
