// Stand-in for the game server (cmd.php): the writer of a character's state keys. Every list is
// written through the layout constants of the program (Account.Own*/Res*/Status*, OtherPlayer.Save*,
// Item.Rec*, Fortress, PetCollection, Witch), so both sides read one definition.
using TorleLix.Commands;
using TorleLix.Common;

namespace TorleLix.Stubs;

/// <summary>An answer of cmd.php: "key:value" pairs joined by '&amp;'.</summary>
public sealed class GameAnswer
{
    private readonly List<(string Key, string Value)> pairs = [];

    public GameAnswer Add(string key, object value)
    {
        pairs.RemoveAll(p => p.Key == key);
        pairs.Add((key, value switch
        {
            string s => s,
            bool b => b ? "1" : "0",
            System.Collections.IEnumerable list => string.Join("/", list.Cast<object>()),
            _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "",
        }));
        return this;
    }

    public static GameAnswer Error(string text) => new GameAnswer().Add("Error", text);

    public override string ToString() => string.Join("&", pairs.Select(p => p.Key + ":" + p.Value));
}

public static class GameState
{
    /// <summary>The inverse of SFTools.GetSFDecString: its escapes applied in reverse order.</summary>
    public static string Enc(string text) =>
        SFTools.TextEscapes.Reverse().Aggregate(text, (t, e) => t.Replace(e.Text, e.Escape));

    /// <summary>The character's whole state, as a login or poll answers it.</summary>
    public static GameAnswer Write(GameCharacter c, GameAnswer? answer = null)
    {
        var a = answer ?? new GameAnswer();
        a.Add("timestamp", GameCharacter.Now);
        a.Add("ownplayername", c.Name);
        a.Add("ownplayersavecharacter", Save(c));
        a.Add("resources", Resources(c));
        a.Add("characterstatus", Status(c));
        a.Add("wagesperhour", c.WagesPerHourSilver);
        a.Add("usersettings", $"0/0/0/0/{c.AdventurePreference}");
        a.Add("skipallow", c.SkipAllowed);
        a.Add("arena", c.ArenaXp);
        a.Add("adventure", Adventure(c));
        a.Add("questofferitems", c.Quests.SelectMany(q => q.Item ?? GameItems.Empty()));
        GameExpeditionKeys.Write(c, a);
        a.Add("backpack", Backpack(c));
        a.Add("ownplayersaveequipment", Equipment(c));
        a.Add("storeitemsshakes", c.WeaponShop.SelectMany(i => i));
        a.Add("storeitemsfidget", c.CharmShop.SelectMany(i => i));
        a.Add("arcanetoilet", new[] { c.ToiletLevel, c.ToiletMana, 0, c.ToiletManaMax });
        a.Add("toiletstate", new[] { 0, 0, c.ToiletSacrifices });
        a.Add("toilettfull", c.ToiletUsedToday);
        a.Add("dicestatus", Dice(c));
        a.Add("witchshop", Witch(c));
        a.Add("smith", new[] { c.DismantleLeft, 0L });
        if (c.Mannequin is { } mannequin)
            a.Add("dummieequipment", Enumerable.Range(1, 10).SelectMany(p => mannequin.GetValueOrDefault((ItemEquipPos)p) ?? GameItems.Empty()));
        if (c.WbEnd > 0)
            a.Add("eventstatus", new long[] { 6, 1, c.WbStart, c.WbEnd, c.WbEnd });
        if (c.WbJoined)
        {
            // The WorldBoss layouts: catalysts, attack timer, battle chests, segment; weak point,
            // hit, then remaining and full health a segment; the catapult's break time.
            a.Add("wbcharacter", new[] { c.WbCatalysts, 0, c.WbBattleChests, c.WbSegment });
            a.Add("wbtower", new long[] { c.WbWeakPoint, 0 }.Concat(c.WbSegmentHealth.SelectMany(h => new[] { h, 1000L })));
            a.Add("wbupgrade", new[] { c.WbCatapultBreaks });
            a.Add("wbammo", new[] { 0, 0, 0 });
            a.Add("wbdailychests", c.WbDailyChests);
        }
        a.Add("combatloglist", string.Concat(c.CombatLog.Select(m => $"{m.Id},{m.Name},{m.Subject},{m.Type},{m.Sent},{(m.Saved ? 1 : 0)};")));
        a.Add("messagelist", string.Concat(c.Mails.Select(m => $"{m.Id},{m.From},{(m.Read ? 1 : 0)},{Enc(m.Subject).Replace(",", " ")},{m.Sent};")));
        a.Add("dungeonprogresslight", c.LightProgress);
        a.Add("dungeonprogressshadow", c.ShadowProgress);
        a.Add("portalprogress", new[] { c.PortalLevel, 0, c.PortalDay });
        a.Add("classportalprogress", new[] { c.ClassPortalLevel, 0, c.ClassPortalDay });
        a.Add("pendingrewards", c.RewardMails.SelectMany(m => new object[] { m.Id, m.Status, m.Type, m.Name, m.Received, m.Until }));
        a.Add("adventscalendar", c.AdventReward is { } advent ? new[] { advent.Code, advent.Amount } : new long[] { 0, 0 });
        a.Add("dailytasklist", new long[] { c.DailyTasks.Count }.Concat(c.DailyTasks.SelectMany(Task)));
        a.Add("dailytaskrewardpreview", c.DailyChests.SelectMany(Chest));
        a.Add("eventtasklist", c.EventTasks.SelectMany(Task));
        a.Add("eventtaskrewardpreview", c.EventChests.SelectMany(Chest));
        a.Add("sfhomeid", Enc(c.SfHomeId));
        a.Add("webshopid", $"pay{c.PlayerId}$r{c.PlayerId}");
        if (c.LdTheme > 0)
            a.Add("iadungeontime", new[] { c.LdTheme, c.LdStart, c.LdEnd, c.LdClose });
        if (c.LdTheme > 0 && c.LdStage != LegendaryDungeonStage.NotEntered)
            a.Add("iadungeon", LegendaryDungeon(c));
        a.Add("fortress", Fortress(c));
        a.Add("fortressstorage", FortressStorage(c));
        a.Add("fortressunits", FortressUnits(c));
        a.Add("unitlevel", c.FortressUnitLevel);
        a.Add("unitprice", Enumerable.Range(0, 3).SelectMany(_ => new[] { 600, 100_00, 50, 50 }));
        a.Add("upgradeprice", Enumerable.Range(0, 3).SelectMany(_ => new[] { 500_00, 200, 200 }));
        a.Add("fortressprice", Enumerable.Range(0, (int)FortressBuildingType.GroupBonus + 1).SelectMany(i => new[] { 3600, 1000_00 * (i + 1), 100, 100 }));
        a.Add("fortressGroupPrice", new[] { 3600, 1000_00, 100, 100 });
        a.Add("ownpets", Pets(c));
        a.Add("ownpetsstats", PetStats(c));
        a.Add("unlockfeature", c.Unlockable.SelectMany(f => new[] { f.Type, f.SubType }));
        c.Guild?.Write(c, a);
        c.Underworld?.Write(c, a);
        return a;
    }

    public static long[] Save(GameCharacter c)
    {
        var s = new long[Account.OwnSaveSize];
        s[OtherPlayer.SavePlayerId] = c.PlayerId;
        s[OtherPlayer.SaveLevel] = c.Level;
        s[OtherPlayer.SaveExperience] = c.Experience;
        s[OtherPlayer.SaveExperienceForNextLevel] = c.ExperienceForNextLevel;
        s[OtherPlayer.SaveHonor] = c.Honor;
        s[OtherPlayer.SaveRank] = c.Rank;
        s[OtherPlayer.SaveArmor] = c.Equipment.Values.Where(i => i[Item.RecType] != (long)ItemType.Weapon).Sum(i => i[Item.RecArmorOrMinDamage]);
        var weapon = c.Equipment.GetValueOrDefault(ItemEquipPos.Weapon);
        s[OtherPlayer.SaveMinDamage] = weapon?[Item.RecArmorOrMinDamage] ?? 1;
        s[OtherPlayer.SaveMaxDamage] = weapon?[Item.RecMaxDamage] ?? 2;
        s[OtherPlayer.SaveMount] = c.MountEnd > GameCharacter.Now ? c.Mount : 0;
        s[CharacterImage.SG_FACE] = 1;
        s[CharacterImage.SG_RACE] = (long)c.Race;
        s[CharacterImage.SG_GENDER] = 1;
        s[CharacterImage.SG_CLASS] = (long)c.Class;
        for (var i = 0; i < 5; i++)
        {
            s[OtherPlayer.SaveBaseAttributes + i] = c.BaseAttributes[i];
            s[OtherPlayer.SaveBonusAttributes + i] = c.BonusAttributes[i] + c.Equipment.Values.Sum(it => it[Item.RecStrength + i]);
        }
        s[Account.OwnAlu] = (long)c.Alu;
        s[Account.OwnUsedBeer] = c.UsedBeer;
        s[Account.OwnBeerOnOffer] = c.BeerOnOffer;
        s[Account.OwnMountEnd] = c.MountEnd;
        s[Account.OwnNextFreeDungeon] = c.NextFreeDungeon;
        s[Account.OwnNextFreePetDungeon] = c.NextFreePetDungeon;
        return s;
    }

    public static long[] Resources(GameCharacter c)
    {
        var r = new long[Account.ResSize];
        r[Account.ResMushrooms] = c.Mushrooms;
        r[Account.ResGold] = c.Silver;
        r[Account.ResLuckyCoins] = c.LuckyCoins;
        r[Account.ResQuickSandGlass] = c.Hourglasses;
        r[Account.ResMetal] = c.Metal;
        r[Account.ResArcane] = c.Arcane;
        r[Account.ResSouls] = c.Underworld?.SavedSouls ?? 0;
        return r;
    }

    public static long[] Status(GameCharacter c)
    {
        var r = new long[Account.StatusSize];
        r[Account.StatusAction] = (long)c.Action;
        r[Account.StatusActionDetail] = c.ActionDetail;
        r[Account.StatusBusyUntil] = c.BusyUntil;
        return r;
    }

    /// <summary>Two leading values, then seven a quest (Tavern.UpdateFromAdventure).</summary>
    public static IEnumerable<long> Adventure(GameCharacter c) =>
        new long[] { 0, 0 }.Concat(c.Quests.SelectMany(q =>
            new[] { q.Location, q.MonsterId, q.Seconds, q.Silver, q.Duration, q.Xp, (long)q.AluPercent }));

    /// <summary>19 values a slot and one more (Bag.Update).</summary>
    public static IEnumerable<long> Backpack(GameCharacter c) =>
        Enumerable.Range(0, c.BagSize).SelectMany(i => c.BagAt(i) ?? GameItems.Empty()).Append(0);

    /// <summary>The ten worn items by ItemEquipPos (slot i + 1 at record i).</summary>
    public static IEnumerable<long> Equipment(GameCharacter c) =>
        Enumerable.Range(1, 10).SelectMany(p => c.Equipment.GetValueOrDefault((ItemEquipPos)p) ?? GameItems.Empty());

    /// <summary>Games left, games a day, next free game, the five dice (DiceGame.Update).</summary>
    public static IEnumerable<long> Dice(GameCharacter c) =>
        new long[] { c.DiceGamesLeft, c.DiceMaxGames, c.DiceNextFree }.Concat(c.Dice.Select(d => (long)d));

    /// <summary>Type, progress, target, points (GameTask).</summary>
    public static long[] Task(GameTaskState t) => [t.Type, t.Current, t.Target, t.Points];

    /// <summary>Opened, points needed, one reward as code and amount (RewardChest).</summary>
    public static long[] Chest(GameChest chest) => [chest.Opened ? 1 : 0, chest.RequiredPoints, 1, chest.Code, chest.Amount];

    /// <summary>Count of active wheels, then type, turns today, _, next free turn (WheelOfFortune.UpdateActive).</summary>
    public static long[] WheelsActive(GameCharacter c) => [1, c.WheelType, c.WheelTurnsToday, 0, c.WheelNextFree];

    /// <summary>Count of wheels, then type, count of pairs (none), turns a day, three more values (WheelOfFortune.UpdateConfig).</summary>
    public static long[] WheelsConfig(GameCharacter c) => [1, c.WheelType, 0, c.WheelMaxTurns, 0, 0, 0];

    /// <summary>The run in the legendary dungeon (LegendaryDungeon.Update): full health, stage at 15,
    /// floor at 17 and 18, the doors (door select) or the room type at 19 and 20.</summary>
    public static long[] LegendaryDungeon(GameCharacter c)
    {
        var d = new long[48];
        (d[1], d[2], d[3], d[4]) = (0, 1000, 1000, 1000);
        d[15] = (long)c.LdStage;
        (d[17], d[18]) = (c.LdFloor, c.LdFloor);
        if (c.LdStage == LegendaryDungeonStage.DoorSelect)
            (d[19], d[20]) = ((long)c.LdDoors[0], (long)c.LdDoors[1]);
        else
            d[19] = (long)c.LdRoom;
        d[22] = c.LdRoom == RoomType.Encounter ? -101 : 999; // a monster (negative id) or nothing
        return d;
    }

    public static long[] Witch(GameCharacter c)
    {
        var w = new long[TorleLix.Common.Witch.DataEnchantPrice + 1];
        w[TorleLix.Common.Witch.DataWantedType] = (long)c.WitchWanted;
        w[TorleLix.Common.Witch.DataCollected] = c.WitchCollected;
        w[TorleLix.Common.Witch.DataRequired] = c.WitchRequired;
        w[TorleLix.Common.Witch.DataUnlocked] = c.WitchEnchantments;
        w[TorleLix.Common.Witch.DataEnchantPrice] = 1000_00;
        return w;
    }

    public static long[] Fortress(GameCharacter c)
    {
        var f = new long[TorleLix.Common.Fortress.FortressHonor + 1];
        for (var i = 0; i < c.FortressLevels.Length; i++) f[i] = c.FortressLevels[i];
        f[TorleLix.Common.Fortress.UpgradeBuilding] = c.FortressUpgrade;
        f[TorleLix.Common.Fortress.UpgradeFinishTime] = c.FortressUpgradeFinish;
        f[TorleLix.Common.Fortress.UpgradeBeganTime] = c.FortressUpgradeBegan;
        f[TorleLix.Common.Fortress.GemSearchFinishTime] = c.GemSearchFinish;
        f[TorleLix.Common.Fortress.NextEnemy] = c.FortressEnemy;
        f[TorleLix.Common.Fortress.NextFreeEnemyTime] = c.FortressNextFreeEnemy;
        f[TorleLix.Common.Fortress.ResourceTime] = c.FortressResourceTime;
        for (var i = 0; i < 3; i++)
        {
            f[TorleLix.Common.Fortress.InBuilding + i] = c.FortressInBuilding[i];
            f[TorleLix.Common.Fortress.MaxInBuilding + i] = 1000;
            f[TorleLix.Common.Fortress.PerHour + i] = 100;
        }
        f[TorleLix.Common.Fortress.FortressRank] = 100;
        f[TorleLix.Common.Fortress.FortressHonor] = 100;
        return f;
    }

    /// <summary>Saved wood and stone, their storage maximum, the next level's maximum.</summary>
    public static long[] FortressStorage(GameCharacter c) =>
        [c.FortressSaved[0], c.FortressSaved[1], 5000, 5000, 10000, 10000];

    /// <summary>Five values a unit in unit order: count, in training, max, training began, finish.</summary>
    public static IEnumerable<long> FortressUnits(GameCharacter c) =>
        c.FortressUnitCount.SelectMany(n => new long[] { n, 0, 20, 0, 0 });

    public static long[] Pets(GameCharacter c)
    {
        var p = new long[PetCollection.DungeonProgress + 5];
        for (var i = 0; i < PetCollection.PetCount; i++)
        {
            p[i] = c.Pets[i];
            p[PetCollection.FedToday + i] = c.PetsFed[i];
        }
        for (var i = 0; i < 5; i++)
        {
            (p[PetCollection.FruitCounts + i], p[PetCollection.FightsDoneFlags + i]) = (c.Fruits[i], c.PetFightsDone[i]);
            p[PetCollection.DungeonProgress + i] = c.HasPetIn(i) ? c.PetDungeonWins[i] : -1;
        }
        (p[PetCollection.Enemy], p[PetCollection.EnemyLevel], p[PetCollection.EnemyPets]) = c.PetEnemy;
        p[PetCollection.NextFreeFightTime] = c.PetNextFreeFight;
        return p;
    }

    public static long[] PetStats(GameCharacter c)
    {
        var p = new long[PetCollection.PetCount * PetCollection.StatsPerPet];
        for (var i = 0; i < PetCollection.PetCount; i++)
        {
            if (c.Pets[i] == 0) continue;
            var o = i * PetCollection.StatsPerPet;
            p[o] = (long)ClassType.Warrior;
            for (var k = 1; k <= 5; k++) p[o + k] = 10L * c.Pets[i];
            p[o + 6] = 100L * c.Pets[i];
        }
        return p;
    }

    /// <summary>
    /// A fight the own character wins in one blow: fightresult (won, _, silver, xp, mushrooms, honor,
    /// _, _, _, then the record of a won item at 9), fightheader (own id and name at 5 and 6, the
    /// opponent's at 52 and 53, lives two after the names) and fight (nine values a blow). A
    /// fight of several (a guild fight) numbers its fightheader and fight keys by <paramref name="number"/>.
    /// </summary>
    public static GameAnswer Fight(GameCharacter c, string opponent, long silver, long xp, long[]? item = null, GameAnswer? answer = null, string number = "")
    {
        var a = answer ?? new GameAnswer();
        var result = new long[9] { 1, 0, silver, xp, 0, 0, 0, 0, 0 }.Concat(item ?? []);
        a.Add("fightresult", result);
        var header = new string[56];
        Array.Fill(header, "0");
        (header[5], header[6], header[8]) = (c.PlayerId.ToString(), c.Name, "1000");
        (header[52], header[53], header[55]) = ("-1", opponent, "100");
        a.Add("fightheader" + number, string.Join("/", header));
        a.Add("fight" + number, $"{c.PlayerId}/0/0/0/0/0/0/0/0");
        return a;
    }
}
