using System.Net;
using TorleLix.Commands;
using TorleLix.Common;
using TorleLix.Stubs;

namespace TorleLix.Tests;

/// <summary>Items, blacksmith, mount, world boss and portrait.</summary>
public class ItemTests
{
    private static (Account Acc, GameCharacter Char) Login(string user, params (string Key, string Value)[] settings)
    {
        var acc = Harness.LoginNewAccount(user);
        // The settings are written only after the login, so they affect the tasker calls that
        // follow and not the login itself.
        foreach (var (key, value) in settings)
            acc.Settings[key] = value;
        return (acc, Harness.StandIn.Game.Characters[user]);
    }

    private static List<ReceivedCommand> Received(string user, string name)
    {
        return Harness.StandIn.Game.Received.Where(c => c.Character == user && c.Name == name).ToList();
    }

    /// <summary>From level 25 the program wears only socketed items: bag and shop items get an empty socket.</summary>
    private static void GiveSockets(Account acc, GameCharacter c)
    {
        // Null bag or shop slots are skipped. A socket value of 1 marks an empty socket;
        // DoInsertGems later replaces it with a gem's model.
        foreach (var item in c.Bag.Concat(c.WeaponShop).Concat(c.CharmShop))
            if (item is not null)
                item[Item.RecSocket] = 1;
        // Without this update the account would still hold the socketless items read at login.
        acc.update();
    }

    /// <summary>
    /// Returns -1 when no item of that type is in the bag, which the tests use to show that an item
    /// has left it.
    /// </summary>
    private static int BagIndexOf(GameCharacter c, ItemType type) => c.Bag.FindIndex(i => i is not null && i[Item.RecType] == (long)type);

    [Fact]
    public void DoEquipping_wears_the_better_bag_items_and_leaves_the_other_class_item_in_the_bag()
    {
        var (acc, c) = Login("itemsequip");
        GiveSockets(acc, c);

        acc.Taskers.Item.DoEquipping();

        // Two equip commands, for the shoes and the ring; the mage's gloves for the Hand slot are
        // of the other class and stay in the bag.
        Assert.Equal(2, Received("itemsequip", GameServer.Name<EquipCommand>()).Count);
        Assert.True(c.Equipment.ContainsKey(ItemEquipPos.Shoes));
        Assert.True(c.Equipment.ContainsKey(ItemEquipPos.Ring));
        Assert.False(c.Equipment.ContainsKey(ItemEquipPos.Hand));
        Assert.NotNull(acc.Equipment[ItemEquipPos.Shoes]);
        Assert.NotNull(acc.Equipment[ItemEquipPos.Ring]);
        // The gloves are the one item left in the account's bag.
        Assert.Single(acc.Bag.GetItems<Item>());

        // Shoes that are no better than the worn ones stay in the bag.
        var weaker = GameItems.Equip(ItemType.Shoes, ClassType.Warrior, 7, 50, 0, 5, 1, 1, 4, 2, 100);
        weaker[Item.RecSocket] = 1;
        lock (c) c.AddToBag(weaker);
        // So does a weapon with the worn one's stats and half its damage.
        var blunt = GameItems.Equip(ItemType.Weapon, ClassType.Warrior, 1, 10, 20, 30, 5, 5, 25, 10, 900);
        blunt[Item.RecSocket] = 1;
        lock (c) c.AddToBag(blunt);
        acc.update();
        acc.Taskers.Item.DoEquipping();
        // The count is still the earlier 2, so neither the weaker shoes nor the blunt weapon
        // caused a further equip command.
        Assert.Equal(2, Received("itemsequip", GameServer.Name<EquipCommand>()).Count);
    }

    [Fact]
    public void OptimizeEquipment_buys_a_better_shop_item_and_wears_it()
    {
        var (acc, c) = Login("itemsbuy", ("BUY", "1"));
        GiveSockets(acc, c);
        // Taken before the purchase, so the assertion below shows that silver was spent.
        var silver = c.Silver;

        Assert.True(acc.Taskers.Item.OptimizeEquipment());

        Assert.NotEmpty(Received("itemsbuy", GameServer.Name<BuyShopCommand>()));
        Assert.True(c.Silver < silver);
        Assert.True(c.Equipment[ItemEquipPos.Weapon][Item.RecModel] >= 10, "the shop's weapon is worn");
        Assert.True(c.Equipment.ContainsKey(ItemEquipPos.Belt), "the shop's belt is worn");
        Assert.Equal(c.Equipment[ItemEquipPos.Weapon][Item.RecModel], acc.Equipment[ItemEquipPos.Weapon]!.OrigModel);
        // Nothing bought stays in the bag: an offer that a purchase of the same pass beats is not bought.
        Assert.DoesNotContain(c.Bag, i => i is not null && i[Item.RecModel] >= 10);
        // Exactly three purchases, although more shop offers might look better than what is worn.
        Assert.Equal(3, Received("itemsbuy", GameServer.Name<BuyShopCommand>()).Count);
    }

    [Fact]
    public void Witch_takes_the_wanted_item_enchants_the_weapon_and_the_shop_buys_an_item()
    {
        var (acc, c) = Login("itemswitch", ("WITCH.SELL_INSTANTLY", "1"), ("ENCHANT", "1"));
        c.WitchWanted = ItemType.Hand;
        c.WitchEnchantments = (long)Enchantment.SwordOfVengeance;
        acc.update();

        acc.Taskers.Item.GiveItemToWitch();
        // The Hand item went to the witch: her collected count is 1 and no Hand item is left in
        // the bag.
        Assert.Equal(1, c.WitchCollected);
        Assert.Equal(-1, BagIndexOf(c, ItemType.Hand));

        var silver = c.Silver;
        acc.Taskers.Item.DoEnchanting();
        Assert.Equal((long)Enchantment.SwordOfVengeance, c.Equipment[ItemEquipPos.Weapon][Item.RecEnchantment]);
        Assert.True(acc.Equipment[ItemEquipPos.Weapon]!.Enchantment.HasFlag(Enchantment.SwordOfVengeance));
        Assert.Equal(silver - 1000_00, c.Silver);

        // The witch wants rings no more: the shoes go to a shop for their price.
        c.WitchWanted = ItemType.Amulet;
        acc.update();
        var shoes = BagIndexOf(c, ItemType.Shoes);
        silver = c.Silver;
        // Bag.Sell is called directly on the shoes' slot rather than through a tasker.
        acc.Bag.Sell(new BagPosition(shoes));
        Assert.Null(c.BagAt(shoes));
        Assert.Equal(silver + 500, c.Silver);
        Assert.Null(acc.Bag[new BagPosition(shoes)]);
    }

    [Fact]
    public void BuySpecialItems_buys_the_mannequin_and_unlocks_it()
    {
        var (acc, c) = Login("itemsmannequin", ("BUY.MANNEQUIN", "1"));
        var mannequin = GameItems.Empty();
        (mannequin[Item.RecType], mannequin[Item.RecSellPrice]) = ((long)ItemType.Mannequin, 5000_00);
        // Shop slot 3 of the weapon shop now offers a mannequin priced through its sell price
        // field.
        c.WeaponShop[3] = mannequin;
        acc.update();
        var silver = c.Silver;

        acc.Taskers.Item.BuySpecialItems();

        Assert.Single(Received("itemsmannequin", GameServer.Name<BuyShopCommand>()));
        Assert.Equal(silver - 5000_00, c.Silver);
        // The mannequin is bought and used at once: it is not in the bag, and the account has a
        // mannequin.
        Assert.Equal(-1, BagIndexOf(c, ItemType.Mannequin));
        Assert.NotNull(acc.Manequin);
    }

    [Fact]
    public void BuySpecialItems_sells_an_item_of_a_full_bag_to_make_room_for_the_mannequin()
    {
        var (acc, c) = Login("itemsfullbag", ("BUY.MANNEQUIN", "1"), ("SELL", "1"));
        var mannequin = GameItems.Empty();
        (mannequin[Item.RecType], mannequin[Item.RecSellPrice]) = ((long)ItemType.Mannequin, 5000_00);
        c.WeaponShop[3] = mannequin;
        // AddToBag returns a negative value once no slot is free, so this loop fills the bag with
        // mage gloves until it is full.
        while (c.AddToBag(GameItems.Equip(ItemType.Hand, ClassType.Mage, 7, 50, 0, 2, 2, 12, 5, 2, 200)) >= 0) { }
        // Counted after filling, so the assertion below can show that exactly two items left the
        // bag.
        var items = c.Bag.Count(i => i is not null);
        acc.update();
        Assert.True(acc.Bag.IsFull);

        acc.Taskers.Item.BuySpecialItems();

        Assert.Single(Received("itemsfullbag", GameServer.Name<BuyShopCommand>()));
        Assert.NotNull(c.Mannequin);
        // One slot is kept free (BAG.KEEP_FREE 1): two items are sold, and the bought mannequin is used.
        Assert.Equal(2, Received("itemsfullbag", GameServer.Name<SellCommand>()).Count);
        Assert.Equal(items - 2, c.Bag.Count(i => i is not null));
        Assert.NotNull(acc.Manequin);
    }

    [Fact]
    public void DoInsertGems_sets_the_bag_gem_into_the_empty_socket_of_the_weapon()
    {
        var (acc, c) = Login("itemsgem");
        // A socket value of 1 gives the worn weapon an empty socket.
        c.Equipment[ItemEquipPos.Weapon][Item.RecSocket] = 1;
        var gem = GameItems.Empty();
        (gem[Item.RecType], gem[Item.RecModel], gem[Item.RecGemValue]) = ((long)ItemType.Gem, 10, 50);
        c.AddToBag(gem);
        acc.update();

        acc.Taskers.Item.DoInsertGems();

        Assert.Equal(-1, BagIndexOf(c, ItemType.Gem));
        // After insertion, the weapon's socket field holds the gem's model (10) and its gem value
        // field holds 50.
        Assert.Equal((10, 50), (c.Equipment[ItemEquipPos.Weapon][Item.RecSocket], c.Equipment[ItemEquipPos.Weapon][Item.RecGemValue]));
        // The account reads gem model 10 on the weapon as a strength gem of value 50.
        Assert.Equal((GemType.Strength, 50), (acc.Equipment[ItemEquipPos.Weapon]!.Gem?.GemType, acc.Equipment[ItemEquipPos.Weapon]!.Gem?.Value));

        // With replacing on, a gem of 55 is not 20 % better than the 50 set; one of 70 is.
        acc.Settings["EQUIP.GEMS.REPLACE"] = "1";
        acc.Settings["EQUIP.GEMS.REPLACE_MIN_DIFFERENCE"] = "20";
        // The same gem array goes back into the bag with value 55, which is 10 % above the 50 set,
        // short of the 20 % minimum.
        gem[Item.RecGemValue] = 55;
        var slot = c.AddToBag(gem);
        acc.update();
        acc.Taskers.Item.DoInsertGems();
        Assert.Equal(50, c.Equipment[ItemEquipPos.Weapon][Item.RecGemValue]);

        // A copy with value 70 replaces the bag's 55 gem: 70 is 40 % above 50, past the 20 %
        // minimum, so this one is set.
        c.Bag[slot] = (long[])gem.Clone();
        c.Bag[slot]![Item.RecGemValue] = 70;
        acc.update();
        acc.Taskers.Item.DoInsertGems();
        Assert.Equal(70, c.Equipment[ItemEquipPos.Weapon][Item.RecGemValue]);
        // The inserted gem leaves its bag slot.
        Assert.Null(c.BagAt(slot));
    }

    [Fact]
    public void DoEquipping_puts_the_rune_item_of_the_first_priority_on_the_mannequin()
    {
        var (acc, c) = Login("itemsrune", ("EQUIP.MANNEQUIN", "1"), ("EQUIP.MANNEQUIN.RUNES", "QuestGold"));
        // An empty mannequin, so the character owns one with no items on it.
        c.Mannequin = [];
        var amulet = GameItems.Equip(ItemType.Amulet, ClassType.All, 30, 0, 0, 5, 5, 5, 5, 5, 100);
        (amulet[Item.RecRuneType], amulet[Item.RecRuneValue]) = ((long)RuneType.QuestGold, 5);
        var slot = c.AddToBag(amulet);
        acc.update();

        acc.Taskers.Item.DoEquipping();

        Assert.Single(Received("itemsrune", GameServer.Name<EquipMannequinCommand>()));
        Assert.Null(c.BagAt(slot));
        Assert.Same(amulet, c.Mannequin[ItemEquipPos.Amulet]);
        Assert.Equal(5, acc.Manequin!.TotalRuneBonus(RuneType.QuestGold));

        // The mannequin's gold rune beats the worn items, which have none: the outfits change places.
        acc.Taskers.Item.SwapToBonusEquipment();
        Assert.Same(amulet, c.Equipment[ItemEquipPos.Amulet]);
        Assert.Equal(5, acc.Equipment.TotalRuneBonus(RuneType.QuestGold));
        // After the swap, the mannequin holds the weapon the character wore before.
        Assert.NotNull(acc.Manequin[ItemEquipPos.Weapon]);
    }

    [Fact]
    public void UseUnlockItems_opens_the_toilet_with_the_key_from_the_bag()
    {
        // A character whose toilet is still locked, with a key in the bag.
        Harness.EnsureStarted();
        // The character is created and changed before the login, so the account reads the locked
        // toilet and the key when it logs in.
        var c = Harness.StandIn.Game.AddCharacter("itemsunlock", "pass");
        c.ToiletLevel = 0;
        var key = GameItems.Empty();
        key[Item.RecType] = (long)ItemType.ToiletKey;
        c.AddToBag(key);
        var acc = Harness.LoginNewAccount("itemsunlock");
        Assert.False(acc.Toilet.IsUnlocked);

        acc.Taskers.Item.UseUnlockItems(ItemType.ToiletKey);

        // Using the key raises the toilet level from 0 to 1 and removes the key from the bag.
        Assert.Equal(1, c.ToiletLevel);
        Assert.Equal(-1, BagIndexOf(c, ItemType.ToiletKey));
        Assert.True(acc.Toilet.IsUnlocked);
    }

    [Fact]
    public void Blacksmith_upgrades_the_cheapest_worn_item_and_dismantles_the_useless_one()
    {
        // The count of dismantled items is kept in the database from run to run: a new name each run.
        var user = $"smith{Guid.NewGuid():N}"[..20];
        var (acc, c) = Login(user, ("BLACKSMITH.UPGRADE.PLAYER", "1"), ("BLACKSMITH.DISMANTLE", "1"),
            ("BLACKSMITH.DISMANTLE.NON_FULL", "1"), ("BLACKSMITH.DISMANTLE.MAX_VALUE_ITEMS", "5"));
        GiveSockets(acc, c);

        acc.Taskers.Blacksmith.DoUpgradePlayerEquipment();

        // The helmet's best attribute (20) makes it the cheapest upgrade: 20 metal.
        Assert.Single(Received(user, GameServer.Name<ItemUpgradeCommand>()));
        // The upgrade count sits in the item's flags as a multiple of UpgradeCountFactor, so
        // dividing by the factor gives the count of 1.
        Assert.Equal(1, c.Equipment[ItemEquipPos.Helmet][Item.RecFlags] / Item.UpgradeCountFactor);
        Assert.Equal(980, c.Metal);
        Assert.Equal(1, acc.Equipment[ItemEquipPos.Helmet]!.UpgradeCount);
        Assert.Equal(980, acc.Blacksmith.Metal);

        acc.Taskers.Blacksmith.DoDismantling();

        // Only the mage's gloves are of no use to the warrior: 2+2+12+5+2 = 23 attributes give 12 metal.
        Assert.Single(Received(user, GameServer.Name<BlacksmithCommand>()));
        Assert.Equal(-1, BagIndexOf(c, ItemType.Hand));
        Assert.Equal(4, c.DismantleLeft);
        // The 12 metal from the dismantled gloves bring 980 to 992.
        Assert.Equal(992, c.Metal);
        Assert.Equal(4, acc.Blacksmith.DismantleLeft);
    }

    [Fact]
    public void DoMount_leases_the_chosen_mount_for_gold()
    {
        var (acc, c) = Login("mountuser", ("MOUNT", "1"), ("MOUNT.TYPE", "2"));
        // Set before DoMount in every mount test here.
        acc.IsLoaded = true;
        var silver = c.Silver;

        acc.Taskers.Mount.DoMount();

        Assert.Single(Received("mountuser", GameServer.Name<LeaseMountCommand>()));
        Assert.Equal((int)Mount.Horse, c.Mount);
        // The horse's lease price of 5_00 is taken from the character's silver.
        Assert.Equal(silver - 5_00, c.Silver);
        Assert.Equal(Mount.Horse, acc.Mount);
        Assert.True(acc.MountEnd > DateTime.Now.AddDays(13));

        // Fourteen days are left now: the next run leases nothing.
        acc.Taskers.Mount.DoMount();
        // Still one lease command in total: the second DoMount sent none.
        Assert.Single(Received("mountuser", GameServer.Name<LeaseMountCommand>()));
    }

    [Fact]
    public void DoMount_steps_down_to_the_gold_mount_without_mushrooms_and_saves_when_gold_is_short()
    {
        var (acc, c) = Login("mountlower", ("MOUNT", "1"), ("MOUNT.TYPE", "4"));
        // With no mushrooms, the dragon of MOUNT.TYPE 4 and the tiger cannot be leased.
        c.Mushrooms = 0;
        acc.update();
        acc.IsLoaded = true;

        acc.Taskers.Mount.DoMount();

        // Dragon and tiger need mushrooms: the horse is leased.
        Assert.Equal("2", Assert.Single(Received("mountlower", GameServer.Name<LeaseMountCommand>())).Args[0]);
        Assert.Equal(Mount.Horse, acc.Mount);

        var (poor, pc) = Login("mountpoor", ("MOUNT", "1"), ("MOUNT.TYPE", "2"));
        // Silver of 1_00 is less than the horse's 5_00 price.
        pc.Silver = 1_00;
        poor.update();
        poor.IsLoaded = true;

        poor.Taskers.Mount.DoMount();

        Assert.Empty(Received("mountpoor", GameServer.Name<LeaseMountCommand>()));
        // Instead of leasing, the program counts one saving for the missing gold.
        Assert.Equal(1, poor.SavingsCount);
    }

    [Fact]
    public void Blacksmith_keeps_the_metal_reserve_and_by_biggest_bonus_upgrades_the_strongest_item()
    {
        var (acc, c) = Login("smithrules", ("BLACKSMITH.UPGRADE.PLAYER", "1"), ("BLACKSMITH.KEEP_METAL", "990"));
        // Strength 60 makes the weapon's best attribute bigger than the helmet's 20.
        c.Equipment[ItemEquipPos.Weapon][Item.RecStrength] = 60;
        acc.update();

        // The cheapest upgrade costs 20 metal; 1000 metal less the reserve of 990 is too little.
        acc.Taskers.Blacksmith.DoUpgradePlayerEquipment();
        Assert.Empty(Received("smithrules", GameServer.Name<ItemUpgradeCommand>()));

        acc.Settings["BLACKSMITH.KEEP_METAL"] = "0";
        // The priority is stored as the enum's number in text, the form the settings hold.
        acc.Settings["BLACKSMITH.UPGRADE.PRIORITY"] = ((int)UpgradePriority.BiggestBonus).ToString();
        acc.Taskers.Blacksmith.DoUpgradePlayerEquipment();

        // The weapon's strength of 60 is the biggest bonus (the helmet's upgrade, 20 metal, is the cheapest).
        Assert.Equal($"{(int)EquipmentInventory.Player}/{(int)ItemEquipPos.Weapon}/1",
            string.Join("/", Assert.Single(Received("smithrules", GameServer.Name<ItemUpgradeCommand>())).Args));
        Assert.Equal(1, acc.Equipment[ItemEquipPos.Weapon]!.UpgradeCount);
        // The upgrade costs the item's best attribute, as with the helmet's 20: 1000 less 60
        // leaves 940.
        Assert.Equal(940, c.Metal);
    }

    [Fact]
    public void DoWorldBoss_joins_collects_the_chests_buys_a_catapult_and_aims_at_the_weak_point()
    {
        var (acc, c) = Login("worldbossuser", ("WORLDBOSS", "1"), ("WORLDBOSS.CATAPULT", "1"), ("WORLDBOSS.WEAKPOINT", "1"));
        (c.WbStart, c.WbEnd) = (GameCharacter.Now - 3600, GameCharacter.Now + 86400);
        acc.update();

        acc.Taskers.WorldBoss.DoWorldBoss();

        Assert.True(c.WbJoined);
        // 30 catalysts, 5 from the daily chest, 10 paid for the catapult.
        Assert.Equal(25, c.WbCatalysts);
        Assert.Equal(0, c.WbBattleChests);
        // The bought catapult stays in use for more than nine hours from now.
        Assert.True(c.WbCatapultBreaks > GameCharacter.Now + 9 * 3600);
        Assert.Equal((int)WorldBossTowerSegment.Segment2, c.WbSegment);
        Assert.Equal(25u, acc.WorldBoss.Event!.Catalysts);
        Assert.NotNull(acc.WorldBoss.Event.Catapult);
        // The next world boss check is planned between nine minutes and one hour ahead.
        Assert.InRange(acc.Taskers.WorldBoss.NextWorldBossCheck, DateTime.Now.AddMinutes(9), DateTime.Now.AddHours(1));
    }

    [Fact]
    public async Task Portrait_names_its_layers_from_the_player_data_and_builds_from_the_blank_images()
    {
        var (acc, c) = Login("portraituser");
        var save = GameState.Save(c);
        save[CharacterImage.SG_GENDER] = 2; // female
        save[18] = 305; // hair 5 in colour 3
        save[20] = 7; // eyes
        var player = OtherPlayer.FromCharacterSave(string.Join("/", save), acc)!;
        var portrait = player.Portrait!;

        string[]? layers = null;
        using var http = new HttpClient(new HttpClientHandler { Proxy = new WebProxy($"http://127.0.0.1:{Harness.StandIn.ProxyPort}"), UseProxy = true });
        // The callback only records the layer names and checks the 300 by 300 size; its null
        // result is never used.
        portrait.BuildImage((names, width, height) =>
        {
            layers = names;
            Assert.Equal((300, 300), (width, height));
            return null!;
        });

        Assert.Equal(
            ["human_female_warrior.png", "human_female_mouth1.png", "human_female_beard_3_0.png", "human_female_nose0.png",
             "human_female_eyes7.png", "human_female_brows_3_0.png", "human_female_ears0.png", "human_female_hair_3_5.png",
             "human_female_special0.png", "human_female_special20.png"],
            layers);
        Assert.EndsWith("/human_f/", portrait.GetBaseUrl());
        foreach (var layer in layers!)
        {
            using var response = await http.GetAsync(portrait.GetBaseUrl() + layer);
            Assert.Equal("image/png", response.Content.Headers.ContentType?.MediaType);
            // Each layer is served as image/png, and its first byte 0x89 opens the PNG signature.
            Assert.Equal(0x89, (await response.Content.ReadAsByteArrayAsync())[0]);
        }
    }
}
