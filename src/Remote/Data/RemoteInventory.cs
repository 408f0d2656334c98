/*
 * Exposes one bag and its account through remote access. The constructor takes a single snapshot
 * of the bag, works out the slot counts, and describes every occupied slot as a RemoteItem. Each
 * description carries the bot's own view of upgrades, disposal and gem placement, and the toilet
 * and blacksmith state is copied alongside. Each operation takes a 0-based bag index and resolves
 * it through ItemAt, then checks its preconditions against the live account and bag. It returns
 * either a refusal with a reason or the wrapped response of the command it sent. An instance built
 * with the parameterless constructor holds no bag or account, so every operation on it is refused.
 */
using TorleLix.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;

namespace TorleLix.Remote.Data
{
[RemoteAccess(HttpMethod.GET | HttpMethod.POST | HttpMethod.OPTIONS)]
    public class RemoteInventory : RemoteBaseClass
    {
        /// <summary>
        /// Only the two-argument constructor sets these fields. ItemAt returns null when either one
        /// is missing, so once an operation has a non-null item it can dereference _bag! and
        /// _account! without further checks.
        /// </summary>
        private readonly Bag? _bag;
        private readonly Account? _account;

        /// <summary>
        /// Items is filled only by the two-argument constructor; the parameterless one leaves it as
        /// an empty list.
        /// </summary>
        [Comment("all items currently in the bag, with what the bot thinks of them: IsUpgrade marks items that would improve the character or a companion, DisposableBy how the bot itself would get rid of an item, GemTarget where it would socket a gem")]
        [DataMember(false)]
        public List<RemoteItem> Items { get; set; } = new List<RemoteItem>();

        /// <summary>
        /// Leaves both fields null, Items empty and every count at zero or false.
        /// </summary>
        public RemoteInventory() : base(nameof(RemoteInventory))
        {
        }

        public RemoteInventory(Bag bag, Account account) : base(nameof(RemoteInventory))
        {
            // Both fields must be assigned before Items is built, because Describe and the helpers
            // it calls dereference _bag and _account.
            _bag = bag;
            _account = account;
            // The slot counts and Items all come from this one snapshot, so they describe the same
            // moment; an empty slot appears as a null entry.
            Item?[] items = bag.Snapshot();
            SlotCount = bag.SlotCount();
            // Counts every null entry, whatever KeepFree is.
            RealFreeSlotCount = items.Count((Item? item) => item is null);
            // KeepFree is a permanent buffer the bot never fills itself, clamped at 0 rather than going negative
            FreeSlotCount = Math.Max(RealFreeSlotCount - bag.KeepFree, 0);
            // IsFull follows the usable count, not the real one: with 3 empty slots and KeepFree
            // at 3 the bag counts as full while RealFreeSlotCount is still 3.
            IsFull = FreeSlotCount == 0;
            // Each entry is paired with its index before empty slots are filtered out, so
            // BagPosition keeps the real slot: a snapshot of [A, null, B] yields A at 0 and B at
            // 2.
            Items = items
                .Select((Item? item, int index) => (item, position: new BagPosition(index)))
                .Where(entry => entry.item is not null)
                .Select(entry => Describe(entry.item!, entry.position))
                .ToList();
            // These values are copied once; the operations below check the live account and bag
            // rather than these properties.
            IsToiletUnlocked = account.Toilet.IsUnlocked;
            ToiletSacrificesLeft = account.Toilet.AvailableSacrifices;
            ToiletAuraLevel = account.Toilet.AuraLevel;
            ToiletManaNow = account.Toilet.ManaNow;
            ToiletManaMax = account.Toilet.ManaMaximum;
            IsToiletFull = account.Toilet.IsFull;
            IsBlacksmithUnlocked = account.Blacksmith.IsUnlocked;
            DismantleLeft = account.Blacksmith.DismantleLeft;
            BlacksmithMetal = account.Blacksmith.Metal;
            BlacksmithArcane = account.Blacksmith.Arcane;
        }

				[DataMember(true)]
        public int SlotCount { get; set; }
				[Comment("usable free slots, i.e. not counting the ones KeepSlotsFree reserves as a permanent buffer the bot won't fill itself - this is what IsFull is based on, and can be lower than the number of actually empty slots in-game")]
				[DataMember(true)]
        public int FreeSlotCount { get; set; }
				[Comment("actually empty slots in-game, ignoring KeepSlotsFree")]
        [DataMember(true)]
        public int RealFreeSlotCount { get; set; }
				[DataMember(true)]
        public bool IsFull { get; set; }
				[DataMember(true)]
        public bool IsToiletUnlocked { get; set; }
				[Comment("items that can still be thrown into the toilet today")]
				[DataMember(true)]
        public int ToiletSacrificesLeft { get; set; }
				[DataMember(true)]
        public int ToiletAuraLevel { get; set; }
				[DataMember(true)]
        public int ToiletManaNow { get; set; }
				[DataMember(true)]
        public int ToiletManaMax { get; set; }
				[Comment("true once the toilet's aura is full - flushing only makes sense then")]
				[DataMember(true)]
        public bool IsToiletFull { get; set; }
				[DataMember(true)]
        public bool IsBlacksmithUnlocked { get; set; }
				[Comment("items that can still be dismantled today")]
        [DataMember(true)]
        public int DismantleLeft { get; set; }
				[Comment("blacksmith currency, used (with arcane) to upgrade equipped items")]
				[DataMember(true)]
        public int BlacksmithMetal { get; set; }
				[Comment("blacksmith currency, used (with metal) to upgrade equipped items")]
				[DataMember(true)]
        public int BlacksmithArcane { get; set; }

        [Comment("flushes the toilet. Only possible once its aura is full (IsToiletFull) and the bag has a free slot for the reward")]
        [OperationContract]
    public RemoteActionResult FlushToilet()
        {
            // With no account the toilet is null too, so this first check also covers a missing
            // account.
            Toilet? toilet = _account?.Toilet;
            if (toilet is null || !toilet.IsUnlocked)
            {
                return RemoteActionResult.Refused("The toilet isn't unlocked yet");
            }

            // A maximum of zero or less is treated as toilet data not yet loaded, and is refused
            // before IsFull is looked at.
            if (toilet.ManaMaximum <= 0)
            {
                return RemoteActionResult.Refused("The toilet data hasn't been loaded yet");
            }

            if (!toilet.IsFull)
            {
                return RemoteActionResult.Refused("The toilet's aura isn't full yet");
            }

            // With no bag the null-conditional gives null, which is not true, so a missing bag is
            // refused the same way as a bag without a free slot.
            if (_bag?.RealFreeSlots.Any() != true)
            {
                return RemoteActionResult.Refused("The bag needs a free slot for the reward");
            }
						
            // _account cannot be null here, because a null account already failed the first check.
            return RemoteActionResult.From(_account!.Send(new ToiletFlushCommand()));
        }

				[Comment("equips the item at the given 0-based bag position")]
        [OperationContract]
    public RemoteActionResult Equip(int position)
        {
            // ItemAt already covers a missing bag or account and a negative position, so a null
            // item is the only refusal these cases need.
            Item? item = ItemAt(position);
            if (item is null)
            {
                return NoItem();
            }

            if (!item.CanEqip)
            {
                return RemoteActionResult.Refused("This item can't be equipped");
            }

            return RemoteActionResult.From(_bag!.Equip(new BagPosition(position)));
        }

        [Comment("drinks the potion at the given 0-based bag position")]
        [OperationContract]
    public RemoteActionResult UsePotion(int position)
        {
            Item? item = ItemAt(position);
            if (item is null)
            {
                return NoItem();
            }

            if (item is not Potion)
            {
                return RemoteActionResult.Refused("This item isn't a potion");
            }

            // Potions are sent through the same bag Equip call as equipment; the type check above
            // is the only thing that limits this operation to potions.
            return RemoteActionResult.From(_bag!.Equip(new BagPosition(position)));
        }

        [Comment("sells the item at the given 0-based bag position to the shop. Unlike the bot's own selling, this never dismantles the item or gives it to the witch instead")]
				[OperationContract]
    public RemoteActionResult SellItem(int position)
        {
            Item? item = ItemAt(position);
            if (item is null)
            {
                return NoItem();
            }

            // An occupied slot is the only check made before the sell command is sent.
            return RemoteActionResult.From(_account!.Send(new SellCommand(new BagPosition(position), true)));
        }

        [Comment("throws the item at the given 0-based bag position into the toilet. Needs an unlocked toilet with sacrifices left today and an item the toilet takes (not one without a sell value, a potion, a pet item or a special item)")]
        [OperationContract]
    public RemoteActionResult ToiletItem(int position)
        {
            Item? item = ItemAt(position);
            if (item is null)
            {
                return NoItem();
            }

            // _account is non-null here because ItemAt returned an item.
            if (!_account!.Toilet.IsUnlocked)
            {
                return RemoteActionResult.Refused("The toilet isn't unlocked yet");
            }

            if (!_account.Toilet.HasSacrificesLeft)
            {
                return RemoteActionResult.Refused("No toilet sacrifices left today");
            }

            // The checks run in this order: unlocked toilet, then sacrifices left, then item type.
            // The first one that fails decides the refusal text.
            if (!CanGoInToilet(item))
            {
                return RemoteActionResult.Refused("The toilet doesn't take this item");
            }

            return RemoteActionResult.From(_account.Send(new PutWCCommand(new BagPosition(position))));
        }

        [Comment("dismantles the equipment item at the given 0-based bag position at the blacksmith. Needs dismantles left today, scout and mage weapons need two")]
        [OperationContract]
    public RemoteActionResult DismantleItem(int position)
        {
            Item? item = ItemAt(position);
            if (item is null)
            {
                return NoItem();
            }

            Blacksmith blacksmith = _account!.Blacksmith;
            if (!item.CanEqip)
            {
                return RemoteActionResult.Refused("Only equipment can be dismantled");
            }

            if (!blacksmith.IsUnlocked)
            {
                return RemoteActionResult.Refused("The blacksmith isn't unlocked yet");
            }

            // Scout and mage weapons cost two dismantles and any other equipment one. With
            // DismantleLeft at 1, a mage weapon is refused with the two-dismantle message, while
            // other equipment goes through.
            int needed = item is Weapon && item.Class is ClassType.Scout or ClassType.Mage ? 2 : 1;
            if (blacksmith.DismantleLeft < needed)
            {
                return RemoteActionResult.Refused(needed == 2
                    ? "Scout and mage weapons need two dismantles left"
                    : "No dismantles left today");
            }

            // Dismantle can still return null, and that is reported as no dismantles left.
            Response? response = blacksmith.Dismantle(item, new BagPosition(position));
            return response is null
                ? RemoteActionResult.Refused("No dismantles left today")
                : RemoteActionResult.From(response);
        }

        [Comment("buys a gem socket for the given bag item, with metal and arcane (the item's socketCostMetal/socketCostArcane) or, if requested, with mushrooms")]
        [OperationContract]
    public RemoteActionResult AddSocket(RemoteSocketRequest request)
        {
            // A null request becomes a null item and ends in NoItem, so request! below is never
            // null.
            Item? item = request is null ? null : ItemAt(request.Position);
            if (item is null)
            {
                return NoItem();
            }

            Blacksmith blacksmith = _account!.Blacksmith;
            if (!blacksmith.IsUnlocked)
            {
                return RemoteActionResult.Refused("The blacksmith isn't unlocked yet");
            }

            // A null cost is the only signal used here, and it covers both an item that already
            // has a socket and one that cannot take one.
            if (item.SocketCosts() is not BlacksmithPayment costs)
            {
                return RemoteActionResult.Refused("This item already has a socket or can't get one");
            }

            // Paying with mushrooms skips the currency check entirely. Otherwise both currencies
            // must cover their costs, so 100 metal against a cost of 120 is refused however much
            // arcane there is.
            if (!request!.Mushrooms && (blacksmith.Metal < costs.Metal || blacksmith.Arcane < costs.Arcane))
            {
                return RemoteActionResult.Refused("Not enough metal or arcane");
            }

            BlacksmithCommandType type = request.Mushrooms
                ? BlacksmithCommandType.WithMushrooms
                : BlacksmithCommandType.WithMetalAndArcane;
            return RemoteActionResult.From(_account.Send(new BlacksmithCommand(type, new BagPosition(request.Position))));
        }

        [Comment("sockets the gem at the given bag position into the given worn item of the character or a companion. GemTarget of a bag gem tells where the bot would put it. Refused if the gem isn't better than the one socketed there")]
        [OperationContract]
    public RemoteActionResult InsertGem(RemoteGemInsertRequest request)
        {
            // As in AddSocket, a null request ends in NoItem before request! is used.
            Item? item = request is null ? null : ItemAt(request.Position);
            if (item is null)
            {
                return NoItem();
            }

            if (item is not Gem gem)
            {
                return RemoteActionResult.Refused("This item isn't a gem");
            }

            CompanionClass? companionClass = null;
            // An empty or whitespace companion means the gem goes into the character's own
            // equipment.
            if (!string.IsNullOrWhiteSpace(request!.Companion))
            {
                // Enum.TryParse also accepts numeric strings, so IsDefined is needed to reject
                // numbers that match no member.
                if (!Enum.TryParse(request.Companion, ignoreCase: true, out CompanionClass parsedCompanion)
                    || !Enum.IsDefined(parsedCompanion))
                {
                    return RemoteActionResult.Refused("Unknown companion");
                }

                companionClass = parsedCompanion;
            }

            // Slot is required: null or empty text fails TryParse and is refused as an unknown
            // slot.
            if (!Enum.TryParse(request.Slot, ignoreCase: true, out ItemType parsedSlot)
                || !Enum.IsDefined(parsedSlot))
            {
                return RemoteActionResult.Refused("Unknown slot");
            }

            // Both a missing companion list and an absent companion give null, which is refused
            // below.
            IEquippable? target = companionClass is null
                ? _account!
                : _account!.Companions?[companionClass.Value];
            if (target is null)
            {
                return RemoteActionResult.Refused("This companion isn't available");
            }

            // The parsed slot indexes the target's equipment, and only a worn item that already
            // has a socket can take the gem.
            Item? worn = target.Equipment[parsedSlot];
            if (worn is null || !worn.HasSocket)
            {
                return RemoteActionResult.Refused("There is no worn item with a socket in this slot");
            }

            // the bot's own gem comparison, with this one gem as the only candidate
            var bagGem = (new BagPosition(request.Position), gem);
            // The same call is used by BestGemTarget, so this refusal matches a socket for which
            // GemTarget would not be chosen.
            if (ItemEvaluator.GetBestGemFor(target, worn, [bagGem]) is null)
            {
                return RemoteActionResult.Refused("The gem isn't better than the one socketed there");
            }

            // A companion needs its own command carrying its class. Both commands take the bag
            // position, the gem and the worn item's position.
            return RemoteActionResult.From(target is Companion companion
                ? _account!.Send(new EquipCompanionCommand(new BagPosition(request.Position), companion.Class, gem, worn.Position))
                : _account!.Send(new EquipCommand(new BagPosition(request.Position), gem, worn.Position)));
        }

        private static RemoteActionResult NoItem()
        {
            return RemoteActionResult.Refused("There is no item in this slot");
        }

        private RemoteItem Describe(Item item, BagPosition pos)
        {
            // Only gems get a socket target; every other item keeps GemTarget null.
            RemoteGemTarget? gemTarget = item is Gem gem ? BestGemTarget(pos, gem) : null;
            // A gem counts as an upgrade exactly when it has a socket target. Any other item
            // counts when the bag reports it better for the character or for any companion that is
            // present.
            var isUpgrade = gemTarget is not null
                || (item is not Gem && Targets(_account!).Any(target => _bag!.IsBetterFor(target.Container, item)));
            return new RemoteItem(item, bagPosition: pos.RawIndex, isUpgrade: isUpgrade)
            {
                DisposableBy = Enum.GetValues<DisposeType>()
                    .Where(type => _bag!.WouldDispose(item, pos, type))
                    .ToList(),
                GemTarget = gemTarget
            };
        }

        /// <summary>
        /// the worn socket of the character or a companion where the bag gem gains the most over
        /// the gem already there, or null if it improves none
        /// </summary>
        private RemoteGemTarget? BestGemTarget(BagPosition pos, Gem gem)
        {
            RemoteGemTarget? best = null;
            foreach ((CompanionClass? companionClass, IEquippable target) in Targets(_account!))
            {
                foreach (Item item in target.Equipment.Items)
                {
                    if (!item.HasSocket)
                    {
                        continue;
                    }

                    // Passing the gem as the only candidate skips sockets it does not improve,
                    // using the same comparison as InsertGem.
                    if (ItemEvaluator.GetBestGemFor(target, item, [(pos, gem)]) is null)
                    {
                        continue;
                    }

                    // Both values are scored for the class of the target wearing the item, so the
                    // same gem can be worth different amounts on the character and on a companion.
                    int newValue = ItemEvaluator.GetGemValueForClass(target.Class, gem);
                    // An empty socket counts as 0, so the gain there is the whole gem value.
                    int current = item.Gem is null ? 0 : ItemEvaluator.GetGemValueForClass(target.Class, item.Gem);
                    // The largest gain wins and ties keep the earlier socket, and the character's
                    // items are visited first. A character socket going from 10 to 30 (gain 20)
                    // loses to an empty companion socket valued 25 (gain 25).
                    if (best is null || newValue - current > best.NewValue - best.CurrentValue)
                    {
                        best = new RemoteGemTarget(companionClass, item.Position, current, newValue);
                    }
                }
            }

            return best;
        }

        /// <summary>
        /// Yields the character first with a null companion class, then each companion that is
        /// present; BestGemTarget relies on this order to break ties.
        /// </summary>
        private static IEnumerable<(CompanionClass? CompanionClass, IEquippable Container)> Targets(Account account)
        {
            yield return (null, account);
            if (account.Companions is { } companions)
            {
                foreach ((CompanionClass companionClass, Companion? companion) in companions)
                {
                    if (companion is not null)
                    {
                        yield return (companionClass, companion);
                    }
                }
            }
        }

        private static bool CanGoInToilet(Item item)
        {
            // Refuses stinking items, potions and every ItemType from PetEgg through SpecialItem.
            // The range relies on the enum's declared order, so any type declared between those
            // two bounds is excluded too.
            return !item.Stinks
                && item.Position is not (ItemType.Potion or (>= ItemType.PetEgg and <= ItemType.SpecialItem));
        }

        private Item? ItemAt(int position)
        {
            // Only negative positions are rejected here; larger ones go straight to the bag
            // indexer.
            if (_bag is null || _account is null || position < 0)
            {
                return null;
            }

            return _bag[new BagPosition(position)];
        }
    }
}
