using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// Runs the smith for one account: breaks down disposable bag items and upgrades player or
/// companion equipment, one upgrade per call.
/// </summary>
public sealed class BlacksmithTasker(Account acc) : Tasker(acc, LogSource.Blacksmith)
{
    private Blacksmith Blacksmith => Account.Blacksmith;

    public void DoDismantling()
    {
        if (Blacksmith is not { DismantleAllowed: true })
        {
            return;
        }

        // Unless the setting allows it, dismantling waits until the bag is full, so items stay
        // sellable until space is needed.
        if (!Settings.BlackSmithDismantleOnNonFullInventory && !Account.Bag.IsFull)
        {
            return;
        }

        // Ascending sort on DismantleSortKey. The arcane reward is negated there, so the highest
        // reward sorts first.
        var disposableItems = Account.Bag.GetDisposableItems(DisposeType.BlackSmith)
            .OrderBy(entry => DismantleSortKey(entry.Item2))
            .ToArray();
        Blacksmith.DismantleAll(disposableItems);
    }

    /// <summary>
    /// What to dismantle first: the cheapest items by default,
    /// or the items with the highest arcane reward.
    /// </summary>
    private long DismantleSortKey(Item item) =>
        Settings.BlackSmithDismantlePriority == DismantlePriority.ArcaneShards
            ? -item.DismantleReward().Arcane
            : item.rawSellPrice;

    public void DoUpgradePlayerEquipment()
    {
        if (!Settings.BlackSmithUpgradePlayer)
        {
            return;
        }

        if (Blacksmith is not { IsUnlocked: true })
        {
            return;
        }

        var candidates = GetUpgradeCandidates(Account.Equipment, EquipmentInventory.Player, Account.Class);
        TryUpgradeBest(candidates, Blacksmith);
    }

    public void DoUpgradeCompanionEquipment()
    {
        if (!Settings.BlackSmithUpgradeCompanion)
        {
            return;
        }

        var companions = Account.Companions;
        if (companions is null)
        {
            return;
        }

        if (Blacksmith is not { IsUnlocked: true })
        {
            return;
        }

        // With priorities the player always comes first - a companion only gets upgraded when
        // there is nothing left to gain on the player himself.
        if (Settings.BlackSmithUpgradePlayer &&
            !GetUpgradeCandidates(Account.Equipment, EquipmentInventory.Player, Account.Class).IsEmpty())
        {
            return;
        }

        foreach (var companion in companions.Values)
        {
            var candidates = GetUpgradeCandidates(
                companion.Equipment,
                companion.Class.ToEquipmentInventory(),
                companion.Class);

            // Stops after the first companion that gets an upgrade, so each call spends resources
            // at most once.
            if (TryUpgradeBest(candidates, Blacksmith))
            {
                return;
            }
        }
    }

    private List<UpgradeCandidate> GetUpgradeCandidates(Equipment equipment, EquipmentInventory inventory, ClassType ownerClass)
    {
        var maxUpgrades = Settings.BlackSmithMaxUpgrades;
        var candidates = new List<UpgradeCandidate>();

        foreach (var (slot, item) in equipment)
        {
            // Skips empty slots and items already at or above the configured upgrade limit.
            if (item is not { Position: not ItemType.None } validItem || validItem.UpgradeCount >= maxUpgrades)
            {
                continue;
            }

            // Items with no upgrade cost cannot be upgraded, so they are never candidates.
            if (validItem.UpgradeCosts() is not { } cost)
            {
                continue;
            }

            // Slots the money saver is saving for are left untouched.
            if (Account.Taskers.MoneySaver.IsSavingForItem(slot))
            {
                continue;
            }

            candidates.Add(new UpgradeCandidate(slot, validItem, inventory, ownerClass, cost));
        }

        return candidates;
    }

    private bool TryUpgradeBest(List<UpgradeCandidate> candidates, Blacksmith blacksmith)
    {
        var pick = PickCandidate(candidates, Settings.BlackSmithUpgradePriority);
        if (pick is null)
        {
            return false;
        }

        // The reserve is added on top of the cost. For example, a cost of 100 metal with a reserve
        // of 50 needs 150 metal on hand.
        var metalNeeded = pick.Cost.Metal + Settings.BlackSmithKeepMetal;
        var arcaneNeeded = pick.Cost.Arcane + Settings.BlackSmithKeepArcane;
        if (blacksmith.Metal < metalNeeded || blacksmith.Arcane < arcaneNeeded)
        {
            return false;
        }

        Upgrade(pick);
        return true;
    }

    /// <summary>
    /// Picks the next upgrade target by the chosen priority. <c>null</c> when there are no candidates.
    /// </summary>
    internal static UpgradeCandidate? PickCandidate(List<UpgradeCandidate> candidates, UpgradePriority priority)
    {
        if (candidates.IsEmpty())
        {
            return null;
        }

        return priority switch
        {
            // The biggest gain counts.
            UpgradePriority.BiggestBonus => candidates.MaxBy(c => WeightedGain(c.Item, c.OwnerClass)),
            UpgradePriority.CostEffective => candidates.MaxBy(c => c.GainPerPrice),
            // The least upgraded items first, the cheapest among them.
            UpgradePriority.Even => PickLeastUpgraded(candidates),
            // The cheapest upgrade wins.
            _ => candidates.MinBy(c => c.WeightedPrice),
        };
    }

    private static UpgradeCandidate? PickLeastUpgraded(List<UpgradeCandidate> candidates)
    {
        var lowest = candidates.Min(c => c.Item.UpgradeCount);
        return candidates.Where(c => c.Item.UpgradeCount == lowest).MinBy(c => c.WeightedPrice);
    }

    private void Upgrade(UpgradeCandidate candidate)
    {
        var slotName = candidate.Item.Position.ToLocalizedString();
        // Asks for exactly one upgrade level.
        var response = Account.Send(new ItemUpgradeCommand(candidate.Inventory, (int)candidate.Slot, 1));

        if (response.Error is { } error)
        {
            WarnFmt(Resources.LogBlacksmithUpgradeFailed, slotName, error);
            return;
        }

        InfoFmt(Resources.LogBlacksmithUpgraded,
            slotName,
            candidate.Cost.Metal,
            candidate.Cost.Arcane,
            candidate.Item.UpgradeCount + 1,
            20);
    }

    /// <summary>
    /// The expected power gain of one upgrade - the level of the item's main bonus is decisive,
    /// weighted by how useful the attribute is for the owning class.
    /// </summary>
    internal static double WeightedGain(Item item, ClassType ownerClass)
    {
        // Only the highest attribute value counts. Several attributes tied at that value each add
        // their share.
        var highest = item.Attributes.Values.Max();
        if (highest <= 0)
        {
            return 0;
        }

        var primary = ownerClass.MainClassType().Config.MainAttribute;
        return item.Attributes
            .Where(attribute => attribute.Item2 == highest)
            .Sum(attribute => 0.03 * highest * Weight(attribute.Item1, primary));
    }

    private static double Weight(Skilltype skill, Skilltype primary) => skill switch
    {
        var s when s == primary => 1.0,
        Skilltype.Endurance => 1.0,
        Skilltype.Luck => 0.3,
        _ => 0.0,
    };

    internal sealed record UpgradeCandidate(
        ItemEquipPos Slot,
        Item Item,
        EquipmentInventory Inventory,
        ClassType OwnerClass,
        BlacksmithPayment Cost)
    {
        /// <summary>
        /// The rough cost of the upgrade - arcane is scarcer than metal, so it weighs heavier.
        /// </summary>
        public long WeightedPrice => Cost.Metal + Cost.Arcane * 10;

        /// <summary>
        /// The bonus per weighted price point - the higher it is, the better the upgrade relates
        /// to its cost.
        /// </summary>
        public double GainPerPrice => WeightedPrice <= 0
            ? 0
            : WeightedGain(Item, OwnerClass) / WeightedPrice;
    }
}
