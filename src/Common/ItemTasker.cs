using System.Text;
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class ItemTasker : Tasker
{
    private Account account;

    public ItemTasker(Account acc) : base(acc, LogSource.Equipment)
    {
        account = acc;
    }

    private Bag Bag => account.Bag;

    /// <summary>
    /// Buys better items for account and companions
    /// </summary>
    /// <param name="manual">Predefinition for ignoring equippables settings</param>
    public bool OptimizeEquipment(bool manual = false)
    {
        account.ClearSavings(MoneyUsage.BetterItem);
        // The Where is lazy, so the settings filter is applied in the loop below, after
        // DoEquipping has run. In manual mode every equippable is kept.
        var equippables = GetEquipables(manual)
            .Where(x => (x is Account && Settings.BuyBetterItems) || (x is Companion && Settings.BuyBetterItemsCompanion) || manual);

        // Lets see what we need to get better items
        if (!manual)
        {
            //Equip first to adapt item-checks to actions for better future decisions
            DoEquipping();
        }

        bool boughtAnything = false;
        foreach (var equippable in equippables)
        {
            // The |= does not short-circuit, so the charm store is still checked when the weapon
            // store bought something.
            boughtAnything |= BuyItemsFromShop(equippable, account.WeaponStore, manual);
            boughtAnything |= BuyItemsFromShop(equippable, account.CharmStore, manual);
        }

        return boughtAnything;
    }

    private List<IEquippable> GetEquipables(bool manual)
    {
        var equippable = new List<IEquippable>();
        if (Settings.EquipBetterItems || manual)
        {
            equippable.Add(account);
        }
        if (Settings.EquipCompanion || manual)
        {
            var companions = account.Companions;
            if (companions != null)
                equippable.AddRange(companions.Values);
        }
        return equippable;
    }

    private bool BuyItemsFromShop(IEquippable equippable, Shop? shop, bool manual)
    {
        var boughtAnything = false;
        foreach ((ShopPosition pos, Item item, double _) in shop?.GetBetterItems(equippable) ?? [])
        {
            // The offers were rated before this loop bought anything: rated again against what is
            // worn now, an offer that a purchase just beat is not bought.
            var boost = ItemEvaluator.CheckItemBoost(equippable, item, ItemType.None, true);
            if (boost > 0 && BuyBetterItem(item, pos, boost, shop))
            {
                boughtAnything = true;
                if (!manual)
                {
                    // In manual mode purchases stay in the bag, because nothing is equipped here.
                    DoEquipping();
                }
            }
        }
        return boughtAnything;
    }

    /// <summary>
    /// Buys the offer into the bag when it is allowed and affordable; saves for it when the gold is short.
    /// </summary>
    private bool BuyBetterItem(Item item, ShopPosition pos, double boost, Shop shop)
    {
        if (!IsAllowedToBuy(item, boost))
            return false;
        if (item.MushroomPrice <= 0 && !account.CanAfford(item.SellPrice, MoneyUsage.BetterItem))
        {
            account.SaveMoney(MoneyUsage.BetterItem, item.SellPrice, $"{item.GetName()}: {item.SellPrice}", item.Position.EquipPosition());
            return false;
        }
        return Bag.MakeFreeSlot() is not null && shop.Buy(pos, false) is not null;
    }

    private bool IsAllowedToBuy(Item item, double boost)
    {
        if (boost < Settings.MinItemBoughtBoostInPercent)
        {
            return false;
        }
        var price = item.MushroomPrice;
        if (price <= 0)
        {
            return true;
        }
        if (price > Settings.MaxItemMushroomPrice)
        {
            return false;
        }
        if (!Settings.BuyBetterItemsMushrooms)
        {
            return false;
        }
        return account.Mushrooms - price >= Settings.MinMushrooms;
    }

    /// <summary>
    /// Buys glass, keys, mannequin and a pet egg.
    /// </summary>
    public void BuySpecialItems()
    {
        // Savings are cleared even when the stores are unavailable and nothing is bought.
        account.ClearSavings(MoneyUsage.SpecialItem);
        if (account.WeaponStore is not { } weaponStore || account.CharmStore is not { } charmStore)
            return;

        var dungeons = account.DungeonCollection.Dungeons;
        // The dungeon lookups below need a loaded collection.
        if (dungeons.Any())
        {
            if (account.Level >= 70 && !dungeons[DungeonType.Toxic_Tree].IsOpen)
            {
                charmStore.BuyDungeonKey();
            }
            if (account.Level >= 110 && !dungeons[DungeonType.Pyramids_of_Madness].IsOpen)
            {
                weaponStore.BuyDungeonKey();
            }
        }

        charmStore.BuyGlass();
        charmStore.BuyScrapbook();

        weaponStore.BuyMannequin();

        var pets = account.PetCollection.Pets;
        // The pet lookups below index into the list, so an empty list skips egg buying.
        if (pets.IsEmpty())
            return;

        //Buy Rhino egg
        if (pets[Pet.IndexFromNumber(PetClass.Water, 16) - 1].CanBeFound)
        {
            charmStore.BuyEgg();
        }
        //Buy Phoenix egg
        if (pets[Pet.IndexFromNumber(PetClass.Fire, 15) - 1].CanBeFound)
        {
            weaponStore.BuyEgg();
        }
    }

    /// <summary>
    /// Transfers all loot-items, equipables and runes to witch "instantly".
    /// Only allowed when the witch is full.
    /// </summary>
    public void GiveItemToWitch()
    {
        if (!Settings.SellItemToWitchinstantly)
        {
            return;
        }
        if (!Witch.IsWitchAvailable(account.Level))
        {
            return;
        }

        var itemPositions = Bag.GetDisposableItems(DisposeType.Witch).Select(kvp => kvp.Position).ToArray();
        Witch.DropItem(account, itemPositions);
    }

    #region Gems
    /// <summary>
    /// Equip gems if available
    /// </summary>
    public void DoInsertGems()
    {
        if (!Settings.EquipGems)
        {
            return;
        }

        var updateRequired = DoGemInsertions(account);
        // Companions
        foreach (var companion in account.Companions?.Values ?? [])
            updateRequired |= DoGemInsertions(companion);

        // One update after all equippables, rather than one per inserted gem.
        if (updateRequired)
        {
            account.update();
        }
    }

    private bool DoGemInsertions(IEquippable equippable)
    {
        if (equippable is null) return false;

        // Gems are filtered per equippable because usefulness depends on that equippable.
        var availableGems = Bag.GetItems<Gem>(gem => IsGoodGem(gem, equippable)).ToList();
        if (availableGems.IsEmpty())
            return false;

        // Account is the only guaranteed non-Companion. These aren't just kept as Companion to not pass around two Types.
        var equippedItemsWithSockets = equippable.Equipment.Items.Where(item => item.HasSocket).ToArray();

        var inserted = InsertGemInEmptySockets(equippable, equippedItemsWithSockets, availableGems);
        if (Settings.EquipGemsReplace)
        {
            // availableGems is shared with the empty-socket pass and shrinks there, so replacement
            // only uses gems left over from it.
            inserted |= ReplaceEquippedGems(equippable, equippedItemsWithSockets, availableGems);
        }

        return inserted;
    }

    private bool IsGoodGem(Gem gem, IEquippable equippable)
    {
        if (Settings.EquipGemsManualSelection && !Settings.EquipGemType.HasFlag(gem.GemType))
            return false;

        // Check if it improves stuff overall
        if (!ItemEvaluator.IsUsefulFor(equippable, gem, Settings))
        {
            return false;
        }

        return true;
    }

    private bool InsertGemInEmptySockets(IEquippable equippable, Item[] equipmentWithSocket, List<(BagPosition Position, Gem Item)> availableGems)
    {
        bool updatedGem = false;

        // A missing gem and a gem of type None both count as an empty socket.
        var socketsWithoutGem = equipmentWithSocket.Where(item => item.Gem?.GemType is null or GemType.None);
        string name = equippable is Companion companion ? companion.Name : account.Name;
        foreach (var itemSocket in socketsWithoutGem)
        {
            if (availableGems.IsEmpty())
                break;
            // Check if we should insert the gem because its better than what we got
            if (ItemEvaluator.GetBestGemFor(equippable, itemSocket, availableGems) is not (var gemPos, var gemItem))
                continue;

            Response response;
            if (equippable is Companion)
            {
                response = account.Send(new EquipCompanionCommand(gemPos, equippable.Class, gemItem, itemSocket.Position));
            }
            else if (equippable is Account)
            {
                response = account.Send(new EquipCommand(gemPos, gemItem, itemSocket.Position));
            }
            else
            {
                Warn("Invalid gem insertion");
                return false;
            }

            if (response.IsError)
            {
                WarnFmt(Resources.GemDebugInsertGemError, response.ErrorString);
                continue;
            }
            updatedGem = true;
            // Removed so the same bag gem is not offered for another socket.
            availableGems.Remove((gemPos, gemItem));
            InfoFmt(Resources.GemDebugInsertGemSuccess, name, gemItem.GemType.ToLocalizedString(), gemItem.Value, itemSocket.Position.ToString());
        }
        return updatedGem;
    }

    private bool ReplaceEquippedGems(IEquippable equippable, Item[] equippedItemsWithSockets, List<(BagPosition Position, Gem Item)> availableGems)
    {
        var name = equippable is Companion companion ? companion.Name : account.Name;
        // The weakest equipped gems come first, so the best remaining bag gems go to them.
        var sortedGemList = equippedItemsWithSockets
            .Where(i => i.Gem != null)
            .Select(i => (item: i, gemValue: ItemEvaluator.GetGemValueForClass(equippable.Class, i.Gem!)))
            .OrderBy(x => x.gemValue).ToList();

        var replacedGems = false;
        foreach (var (gemItemToReplace, gemvalueForClass) in sortedGemList)
        {
            //Check for strongest, available gem
            if (ItemEvaluator.GetBestGemFor(equippable, gemItemToReplace, availableGems) is not ({ } pos, { } gem)) continue;

            var gemClassValue = ItemEvaluator.GetGemValueForClass(equippable.Class, gem);
            // Replacement must beat the current gem by at least EquipGemsReplaceMinDifference
            // percent, unless the new gem is of type All or Legendary. For example, 150 against
            // 120 gives a ratio of 1.25, which passes a setting of 20 (threshold 1.2) but fails a
            // setting of 30.
            double newGem = (double)gemClassValue / gemvalueForClass;

            if (gem.GemType is not (GemType.All or GemType.Legendary)
                && newGem < (Settings.EquipGemsReplaceMinDifference / 100.0) + 1)
            {
                continue;
            }

            ICommand cmd = equippable switch
            {
                Companion c => new EquipCompanionCommand(pos, equippable.Class, gem, gemItemToReplace.Position),
                Account acc => new EquipCommand(pos, gem, gemItemToReplace.Position),
                _ => throw new ArgumentException($"Equippable has to be {nameof(Companion)} or {nameof(Account)}", nameof(equippable))
            };
            var response = account.Send(cmd);
            if (response.IsError)
            {
                WarnFmt(Resources.GemDebugReplaceGemError, response.ErrorString);
                continue;
            }
            // Removed so the same bag gem is not offered for another socket.
            availableGems.Remove((pos, gem));
            replacedGems = true;

            // Logged as a percentage of the old value, for example 125 for a ratio of 1.25.
            InfoFmt(Resources.GemDebugReplaceGemSuccess, name, gemItemToReplace.Position, Math.Round(newGem * 100, 2));
        }

        return replacedGems;
    }
    #endregion

    /// <summary>
    /// Equips better items for account and companions.
    /// Also swaps the mannequin bonus item.
    /// </summary>
    /// <param name="manual">Overwrite UI Setting</param>
    public void DoEquipping(bool manual = false)
    {
        // Per-equippable settings are checked again in GetEquipables. This only skips the case
        // where both are off.
        if (!manual && (Settings is { EquipBetterItems: false, EquipCompanion: false }))
        {
            return;
        }

        foreach (var equippable in GetEquipables(manual))
        {
            EquipBetterItems(equippable);
        }

        //Mannequin
        EquipMannequin();
    }

    /// <summary>
    /// Equips the best rune for each slot
    /// Prioritises mannequin items
    /// - If the equipped item is better or equal, don't equip
    /// - If we have a prio rune with higher value on another item, don't equip
    /// - If this item has a higher prio rune, equip it
    /// - If the 2 runes have the same prio, equip the one with the higher value
    /// - If we have more than the Max Value of the equipped one equip it, the overcap is going to be lost
    /// </summary>
    private void EquipMannequin()
    {
        if (!Settings.EquipMannequin)
            return;

        if (account.Manequin is not { } current)
            return;

        var itemsToEquip = GetNewManequinItems(current);
        // Nothing to send when no slot got a candidate.
        if (itemsToEquip.All((a) => a.Item2 == null)) return;

        foreach (var (slot, bestRune) in itemsToEquip)
        {
            if (bestRune is not (var item, var bagPos)) continue;
            if (item.Rune is not { } itemRune)
                continue;

            Info($"Equipping a better mannequin item: {item.Position.ToLocalizedString()} ({itemRune.RuneType.ToLocalizedString()}:{itemRune.Value})");
            var response = account.Send(new EquipMannequinCommand(bagPos, item, slot));

            if (response.IsError)
                Warn($"Could not equip rune bonus item: {response.ErrorString}");
        }
    }

    private EnumMap<ItemEquipPos, (Item, BagPosition)?> GetNewManequinItems(Equipment manequin)
    {
        // Only prioritised rune types get a total, and the rest stay 0. The totals describe the
        // mannequin as it is now and are not updated as candidates are picked in the loop below.
        EnumMap<RuneType, int> currentManequinRuneBonuses = new(0);
        foreach (LocalizedEnum<RuneType> runeType in Settings.ManequinRunePrio)
        {
            currentManequinRuneBonuses[runeType.GetEnum()] = manequin.TotalRuneBonus(runeType.GetEnum());
        }

        //Check which bag item to equip
        EnumMap<ItemEquipPos, (Item, BagPosition)?> equip = new(null);

        foreach (var (pos, item) in account.Bag.GetItems<Item>())
        {
            if (item.Rune == null)
            {
                continue;
            }
            RuneType newRune = item.Rune.RuneType;
            // A lower index means a higher priority in ManequinRunePrio.
            int newPrio = Settings.ManequinRunePrio.IndexOf(newRune);
            if (newPrio == -1)
            {
                //Rune prio not found => lowest priority
                continue;
            }
            if (!ItemEvaluator.CanEquipItem(account, item))
            {
                //This item doesn't fit our class. Avoid equiping it
                continue;
            }

            // Items without an equip position cannot go on the mannequin.
            if (item.Position.EquipPosition() is not ItemEquipPos itemPos)
                continue;

            // If the position is already filled, check if it's worth replacing
            if (equip[itemPos] is (var itemAtBest, var itemAtBestBag) best)
            {
                var betterRuneOldItem = itemAtBest.Rune;
                if (betterRuneOldItem != null)
                {
                    int betterPrio = Settings.ManequinRunePrio.IndexOf(betterRuneOldItem.RuneType);
                    // The candidate's rune ranks below the one already chosen for this slot. Take
                    // it only when the chosen rune is already capped on the mannequin and the
                    // candidate's rune is not.
                    if (betterPrio < newPrio)
                    {
                        //Better item has lower prio. We need ASP, BS, BS + ASP, but have BSP, BSP, BS + BSP. Equip BS + ASP
                        if (currentManequinRuneBonuses[betterRuneOldItem.RuneType] >= betterRuneOldItem.RuneType.MaxValue()
                            && currentManequinRuneBonuses[newRune] < newRune.MaxValue())
                        {
                            equip[itemPos] = (item, pos);
                        }
                        continue;
                    }
                    if (betterPrio == newPrio)
                    {
                        //same rune
                        if (item.Rune.Value > betterRuneOldItem.Value)
                        {
                            equip[itemPos] = (item, pos);
                        }
                        continue;
                    }
                    // The candidate's rune ranks above the chosen one. It still loses if its
                    // mannequin total has already reached the cap.
                    if (currentManequinRuneBonuses[newRune] < newRune.MaxValue())
                    {
                        equip[itemPos] = (item, pos);
                    }
                }
            }
            else // otherwise just equip it
            {
                // No candidate for this slot yet, so compare against the item the mannequin
                // currently wears there.
                var oldItem = manequin[itemPos];
                var oldRune = oldItem?.Rune;
                if (oldRune == null)
                {
                    equip[itemPos] = (item, pos);
                    continue;
                }
                int previousRuneSlot = Settings.ManequinRunePrio.IndexOf(oldRune.RuneType);
                //New prio is lower than old one. We have prio ASP, ASP, others. Old item is ASP - OtherRune. New one is BSP. Only equip if ASP of old item is no longer needed (can be its Mannequin item)
                if (previousRuneSlot != -1 && previousRuneSlot < newPrio)
                {
                    // The old item carries a higher-priority rune. It is only given up if that
                    // rune's total stays at or above its cap without this item, and this item is
                    // the weakest mannequin carrier of that rune. For example, a total of 120, an
                    // old value of 20 and a cap of 100 leaves 100, so the swap is allowed.
                    if (currentManequinRuneBonuses[oldRune.RuneType] - oldRune.Value >= oldRune.RuneType.MaxValue() &&
                        oldItem == manequin.Values
                        .Where(a => a?.Rune?.RuneType == oldRune.RuneType)
                        .MinBy(a => a?.Rune?.Value))
                    {
                        equip[itemPos] = (item, pos);
                    }
                    continue;
                }
                if (previousRuneSlot == newPrio)
                {
                    //same rune
                    if (item.Rune.Value > oldRune.Value)
                    {
                        equip[itemPos] = (item, pos);
                    }
                    continue;
                }
                if (currentManequinRuneBonuses[newRune] < newRune.MaxValue())
                {
                    equip[itemPos] = (item, pos);
                }
            }
        }

        return equip;
    }

    /// <summary>
    /// Loot everything thats useful and equip it directly
    /// </summary>
    /// <remarks>There should be a way to unify this and <see cref="OptimizeEquipment"/> at some point.</remarks>
    private void EquipBetterItems(IEquippable equippable)
    {
        // Lets start with equipping loot items
        var name = equippable is Companion companion ? companion.Name : account.Name;
        foreach (var (typ, (pos, boost, item)) in GetBetterItemList(equippable))
        {
            // Read before sending so the log can tell a first item apart from a replacement.
            var orig = equippable.Equipment[typ];

            // Only the account command takes a target slot, which can be Shield for an Assassin's
            // weapon. Companions get no slot.
            ICommand cmd = equippable switch
            {
                Account _ => new EquipCommand(pos, item, typ),
                _ => new EquipCompanionCommand(pos, equippable.Class, item)
            };
            var response = account.Send(cmd);
            if (response.IsError)
            {
                Warn($"Could not equip item: {response.ErrorString}");
            }
            else if (orig == null)
            {
                InfoFmt(Resources.ItemEquippedFirstItem, name, typ.ToLocalizedString());
            }
            else
            {
                InfoFmt(Resources.ItemEquipped, name, Math.Round(boost, 2), typ.ToLocalizedString());
            }
        }
    }

    private Dictionary<ItemType, (BagPosition, double, Item)> GetBetterItemList(IEquippable equippable)
    {
        Dictionary<ItemType, (BagPosition Position, double Boost, Item Item)> betterItems = [];

        foreach (var (pos, item) in Bag.GetItems<Item>())
        {
            if (!ItemEvaluator.CanEquipItem(equippable, item))
                continue;
            // Usefulness is judged against the item currently equipped in the item's own slot.
            if (!ItemEvaluator.IsUsefulFor(equippable, item, Settings, equippable.Equipment[item.Position]))
                continue;

            var itemPositions = new List<ItemType>(1) { item.Position }; //ItemType of this item
            //Assassin exception. Can replace the shield with a weapon
            if (equippable.Class == ClassType.Assassin && item.Position == ItemType.Weapon)
            {
                itemPositions.Add(ItemType.Shield);
            }

            //Order by check-result in descending order for performance
            foreach (var (position, boost) in itemPositions
                .Select(position => (position, boost: ItemEvaluator.CheckItemBoost(equippable, item, position)))
                .Where(x => x.boost > 0 && x.boost >= Settings.MinItemBoostInPercent)
                .OrderByDescending(x => x.boost))
            {
                // The slots are tried best boost first, and the break gives each item at most one
                // slot. If another item already holds both slots with a higher boost, this item is
                // dropped.
                if (!betterItems.TryGetValue(position, out var old) || old.Boost < boost)
                {
                    betterItems[position] = (pos, boost, item);
                    break;
                }
            }
        }

        return betterItems;
    }

    /// <summary>
    /// Enchants all items in the account in the order: Account, Companions, Bag
    /// </summary>
    public void DoEnchanting()
    {
        // Cleared before the checks, so savings are also cleared when enchanting is off or the
        // witch is not available.
        account.ClearSavings(MoneyUsage.EnchantItem);

        if (!Settings.EnchantItems || !Witch.IsWitchAvailable(account.Level))
            return;

        account.Server.Witch.EnchantAll(account);
    }

    /// <summary>
    /// Swaps the account equipment with `<see cref="Account.Manequin"/>` if the account is better then in the arena.
    /// </summary>
    public void SwapToBattleEquipment()
    {
        Equipment? manequin = account.Manequin;
        if (manequin is null)
            return;
        Account accountWithoutMannequin = account.Clone() as Account;
        Account accountWithMannequin = (account.Clone() as Account)!;
        // The equipment gets its own copy, so the simulated equipping below works on that copy.
        accountWithMannequin.Equipment = accountWithMannequin.Equipment.Clone();
        foreach (var (_, manequinItem) in manequin)
        {
            if (manequinItem == null)
                continue;
            ItemEvaluator.EquipItem(accountWithMannequin, manequinItem, manequinItem.Position);
        }

        //Lets fight
        FightSimulator fightSimulator = new();
        var result = fightSimulator.SimulateArenaFight(accountWithoutMannequin, accountWithMannequin, null);

        // The first fighter has no mannequin items. A win ratio below one half means the mannequin
        // setup wins more often, so the outfits are swapped.
        if (result.WinRatio < 0.5m)
        {
            var response = account.Send(new SwapMannequinCommand());
            Info("Swapping equipment with manequin for it's attributes");
            if (response.IsError)
                Error($"Could not swap equipment: {response.ErrorString}");
        }
    }

    /// <summary>
    /// Swaps the account equipment with `<see cref="Account.Manequin"/>` if the account is better for bonus items
    /// </summary>
    public void SwapToBonusEquipment()
    {
        Equipment? manequin = account.Manequin;
        if (manequin is null)
            return;

        var bonus = CalculateEquipmentBonuses(manequin);
        var equippedBonus = CalculateEquipmentBonuses(account.Equipment);
        // Swaps only on a strictly higher score, so a tie keeps the current outfit.
        if (bonus > equippedBonus)
        {
            Info("Swapping equipment with manequin for it's bonus runes");
            var response = account.Send(new SwapMannequinCommand());
            if (response.IsError)
                Error($"Could not swap equipment: {response.ErrorString}");
        }
    }

    private double CalculateEquipmentBonuses(Equipment equip)
    {
        int gold = equip.TotalRuneBonus(RuneType.QuestGold, true);
        int xp = equip.TotalRuneBonus(RuneType.QuestXP, true);
        int epic = equip.TotalRuneBonus(RuneType.EpicChance, true);
        int itemQuality = equip.TotalRuneBonus(RuneType.ItemQuality, true);

        Info($"Bonus: gold {gold}%, xp: {xp}%, epic: {epic}%, item: {itemQuality}");

        // Gold and XP count fully, while epic chance and item quality count a tenth. For example,
        // gold 10, xp 5, epic 50 and item 20 gives 10 + 5 + 5 + 2 = 22.
        return gold + xp + (epic / 10.0) + (itemQuality / 10.0);
    }

    public void UseUnlockItems(ItemType type)
    {
        foreach (var (pos, item) in Bag.GetItems<Item>(i => i.Position == type))
        {
            // The message is logged before the item is used, whether or not using it succeeds.
            switch (type)
            {
                case ItemType.Resource:
                    // The empty string stands in for a resource name that has no localized text.
                    InfoFmt(Resources.EquipResource, ((ResourceItem)item).Amount.Pretty(), Resources.ResourceManager.GetString(((ResourceItem)item).GetName()) ?? "");
                    break;
                case ItemType.HeartOfDarkness:
                    Info(Resources.HeartofDarknessUsed, LogSource.Underworld);
                    break;
                case ItemType.WheelOfFortuneV2:
                    Info(Resources.WoFV2Used, LogSource.WheelOfFurtune);
                    break;
                case ItemType.ToiletKey:
                    Info(Resources.KeyUsedToilet, LogSource.Tavern);
                    break;
                case ItemType.QuickSandGlass:
                    Info(string.Format(Resources.UsedGlass, ((QuickSandGlassOrGral)item).Amount), LogSource.Tavern);
                    break;
                case ItemType.Gral:
                    Info(Resources.UsedHolyGrail, LogSource.Tavern);
                    break;
            }
            // A toilet key is used by opening the toilet. Every other type is used by equipping
            // its bag position.
            if (type == ItemType.ToiletKey)
            {
                account.Send(new OpenToiletCommand());
            }
            else
            {
                Bag.Equip(pos);
            }
        }
    }
}
