/*
 * Tracks the account's bag as an array of item slots: five base slots plus one per treasury level,
 * refreshed from a server field list by Update and read through the position indexer, the
 * free-slot properties and GetItems. Free slots exclude the first KeepFree empty slots, which stay
 * reserved. MakeFreeSlots frees space in escalating steps: potions, equipping, dismantling, and
 * finally selling. The items to sell come from GetDisposableItems, which combines settings-based
 * IsAllowedToDispose with IsItemUsable checks against the account and companions, and can wash
 * candidates first. Update and Snapshot lock on the items array while touching it.
 */
using System;

namespace TorleLix.Common {
	public class Bag : GameElement {
		#region Constants

		/// <summary>
		/// Base slot count before treasury levels are added.
		/// </summary>
		const int BAG_SLOTS = 5;

		#endregion

		#region Constructors

		public Bag(Account acc) : base("Bag", acc, LogSource.Account) {
			// Sized once here; Update can only grow the array, never shrink it.
			Items = new Item[SlotCount()];
		}

		#endregion

		#region Properties

		Item[] Items { get; set; }

		/// <summary>
		/// ElementAtOrDefault returns null for an out-of-range index as well as for an empty slot.
		/// </summary>
		public Item this[BagPosition i] => Items.ElementAtOrDefault(i.RawIndex);

		public Item[] Snapshot() {
			lock (Items) {
				// Clone gives a shallow copy: the array is new but the Item objects are shared.
				return Items.Clone() as Item[] ?? [];
			}
		}

		public IEnumerable<BagPosition> RealFreeSlots => Items.Index().Where(a => a.Item is null).Select(a => new BagPosition(a.Index));
		/// <summary>
		/// Reserved empty slots are the lowest-indexed ones; with empty indices 0, 2, 3 and
		/// KeepFree 1, FreeSlots yields 2 and 3.
		/// </summary>
		public IEnumerable<BagPosition> FreeSlots => RealFreeSlots.Skip(KeepFree);
		public BagPosition? FreeSlot => FreeSlots.Select(a => (BagPosition?)a).FirstOrDefault();
		/// <summary>
		/// True whenever the number of empty slots is at most KeepFree.
		/// </summary>
		public bool IsFull => !FreeSlot.HasValue;
		public int KeepFree => Settings.KeepSlotsFree;

		#endregion

		#region Methods

		public int SlotCount() {
			// A missing fortress counts as level 0, and negative levels are clamped, so treasury
			// level 10 gives 15 slots.
			var treasureLevel = Account.Fortress?.Buildings[FortressBuildingType.Treasury].Level ?? 0;
			return BAG_SLOTS + int.Max(treasureLevel, 0);
		}

		public override string ToString() {
			var size = Items.Length;
			var usedSlots = Items.Count(a => (a != null));
			return $"{usedSlots}/{size}";
		}

		public bool Update(string backpack) {
			var data = SFTools.MakeList(backpack);
			// Each slot takes 19 fields and there is one extra field; 96 fields pass (95 % 19 ==
			// 0) and give 96 / 19 = 5 slots.
			if ((data.Count - 1) % 19 != 0) {
				return false;
			}
			var slotCount = data.Count / 19;
			var newItems = new List<Item?>();
			for (var i = 0; i < slotCount; i++) {
				var item = Item.parseItem(data, 19 * i);
				// A parsed slot whose type is None is stored as an empty slot.
				newItems.Add((item.Position == ItemType.None) ? null : item);
			}

			var updated = false;
			lock (Items) {
				// Existing entries are copied into the larger array, so slots beyond the new data
				// keep their old items.
				if (newItems.Count > Items.Length) {
					var newBag = new Item[newItems.Count];
					Items.CopyTo(newBag, 0);
					Items = newBag;
				}
				foreach (var (i, item) in newItems.Index()) {
					// A slot is replaced only when it changes between empty and filled or Equals
					// reports a difference, so unchanged data raises no notification.
					if ((Items[i] == null && item != null) || (Items[i] is not null && item == null) || !(Items[i]?.Equals(item) ?? true)) {
						Items[i] = item;
						updated = true;
					}
				}
			}
			if (updated) {
				this.Account.NotifyPropertyChanged(nameof(Bag));
			}
			return updated;
		}

		public void Sell(SellStrategy sellType) {
			Sell(sellType, 1);
		}

		/// <summary>
		/// Sorts ascending by the chosen key, so MostValuable negates profit to sell the dearest
		/// first; selling stops once enough free slots exist.
		/// </summary>
		void Sell(SellStrategy sellType, int requiredSlots) {
			Func<(BagPosition Position, Item Item), double> orderBy;
			Func<(BagPosition Position, Item Item), bool> filter = _ => true;
			switch (sellType) {
				case SellStrategy.LeastValuable:
					orderBy = i => i.Item.getCurrentMaxProfit(this.Account);
					break;
				case SellStrategy.MostValuable:
					orderBy = i => -i.Item.getCurrentMaxProfit(this.Account);
					break;
				case SellStrategy.UnusedBottle:
					filter = i => i.Item is Potion potion && !potion.IsUsefulFor(Account);
					orderBy = i => i.Item.getCurrentMaxProfit(this.Account);
					break;
				case SellStrategy.LessValuableBoost:
				default:
					orderBy = i => ItemEvaluator.CheckItemBoost(Account, i.Item);
					break;
			}

			foreach (var pos in GetDisposableItems(DisposeType.Shop).Where(filter).OrderBy(orderBy).Select(i => i.Position)) {
				Sell(pos);
				// Checked after every sale, so at most as many items are sold as the slots
				// require.
				if (this.FreeSlots.Count() >= requiredSlots) {
					break;
				}
			}
		}

		public (BagPosition Position, Item item)[] GetBetterItems(IEquippable target) {
			return GetItems<Item>(item => IsBetterFor(target, item)).ToArray();
		}

		public bool IsBetterFor(IEquippable target, Item item) {
			// The bag item must be equippable, useful compared with what the target wears in that
			// slot, and give a positive boost.
			return item.CanEqip
				&& ItemEvaluator.IsUsefulFor(target, item, Settings, target.Equipment[item.Position])
				&& ItemEvaluator.CheckItemBoost(target, item, ItemType.None) > 0;
		}


		/// <summary>
		/// Returns disposable items; when washing is enabled and the toilet is unlocked, eligible
		/// items are washed first and dropped from the result if they become usable.
		/// </summary>
		public List<(BagPosition Position, Item item)> GetDisposableItems(DisposeType type) {
			var allDuds = this.GetItems<Item>().Where(a => WouldDispose(a.Item, a.Position, type)).ToList();

			if (!this.Settings.WashItems || !this.Account.Toilet.IsUnlocked) {
				return allDuds;
			}

			var isDressingRoomUpdated = false;
			for (var i = 0; i < allDuds.Count; i++) {
				var (position, item) = allDuds[i];
				// Items that already stink or are washed, and item types with no equip slot, are
				// not washed.
				if (item.Stinks || item.IsWashed) {
					continue;
				}
				if (item.Position.EquipPosition() is null) {
					continue;
				}
				if (item.Class == ClassType.All) {
					if (!this.Settings.WashItemsNoClass) {
						continue;
					}
				} else {
					// Item is class specific
					if (ItemEvaluator.CanEquipItem(this.Account, item)) {
						// Items of the account's own class are washed only when companions are
						// loaded and WashItemsOwnClass is set.
						if (this.Account.Companions is null) {
							continue;
						}
						if (!this.Settings.WashItemsOwnClass) {
							continue;
						}
					} else {
						if (!this.Settings.WashItemsOtherClass) {
							continue;
						}
					}
				}
				if (!this.Settings.WashItemsGemWeapon && item.Gem is not null && item is Weapon) {
					continue;
				}
				// The account is refreshed once, before the first wash, so later checks see
				// current bag contents.
				if (!isDressingRoomUpdated) {
					this.Account.update();
					isDressingRoomUpdated = true;
				}
				// Check if the item we wanna wash is still there (maybe its already washed)
				if (this[position] is not { } nonNullItem || !nonNullItem.Equals(item) || nonNullItem.IsWashed) {
					allDuds.RemoveAt(i);
					i--;
					continue;
				}
				if (this.Account.Send(new WashItemCommand(position)).IsError) {
					Warn($"Could not wash item: {position}");
					// Stops washing on the first failed wash; the remaining entries are returned
					// unwashed.
					break;
				}
				if (this[position] is not { } newItem) {
					Warn($"Item disappeared after washing it: {position}");
					allDuds.RemoveAt(i);
					break;
				}
				// A washed item is re-evaluated: if usable it is kept in the bag, otherwise its
				// entry is replaced with the washed version.
				if (IsItemUsable(newItem, position)) {
					allDuds.RemoveAt(i);
					i--;
				} else {
					allDuds[i] = (position, newItem);
				}
			}
			return allDuds;
		}

		public bool WouldDispose(Item item, BagPosition position, DisposeType type) {
			return IsAllowedToDispose(item, type) && !IsItemUsable(item, position);
		}

		bool IsItemUsable(Item item, BagPosition position) {
			// With SellIgnoreBetter off, no item counts as usable, so every allowed item is
			// disposable.
			if (!this.Settings.SellIgnoreBetter) {
				return false;
			}

			// The account is always checked; companions are added only when EquipCompanion is set
			// and they are loaded.
			var equippableChars = new List<IEquippable> { Account };
			if (Settings.EquipCompanion && Account.Companions is { } companions) {
				equippableChars.AddRange(companions.Values);
			}

			foreach (var equippable in equippableChars.OfType<IEquippable>()) {
				if (item is Gem gem) {
					// A gem counts as usable if any equipped item of any checked character still
					// needs it.
					if (!equippable.Equipment.Items.Any(i => IsGemStillNeeded(equippable, i, gem, position))) {
						continue;
					}
					return true;
				} else if (item.Position != ItemType.None && ItemEvaluator.CanEquipItem(equippable, item)) {
					var equippedItem = equippable.Equipment[item.Position];
					if (ItemEvaluator.IsUsefulFor(equippable, item, Settings, equippedItem)) {
						var bestScore = Settings.MinItemBoostInPercent;
						// The boost must reach MinItemBoostInPercent, not merely be positive.
						if (ItemEvaluator.CheckItemBoost(equippable, item, ItemType.None, false) >= bestScore) {
							return true;
						}
					}
				}
			}

			return false;
		}
		bool IsGemStillNeeded(IEquippable equippable, Item targetItem, Gem gem, BagPosition position) {
			if (!targetItem.HasSocket) {
				return false;
			}
			// Asks for the best gem among a list holding only this gem; null means it does not
			// suit the item.
			if (ItemEvaluator.GetBestGemFor(equippable, targetItem, [(position, gem)]) is null) {
				return false;
			}
			var currentGem = targetItem.Gem;
			// An empty socket always wants the gem.
			if (currentGem is null || currentGem.GemType == GemType.None) {
				return true;
			}

			if (!this.Settings.EquipGemsReplace) {
				return false;
			}
			var currentGemValue = ItemEvaluator.GetGemValueForClass(equippable.Class, currentGem);
			if (currentGemValue <= 0) {
				return true;
			}
			var newGemValue = ItemEvaluator.GetGemValueForClass(equippable.Class, gem);
			switch (gem.GemType) {
				case GemType.All:
				case GemType.Legendary:
					return true;
				default:
					// With EquipGemsReplaceMinDifference 20 the threshold ratio is 1.2; a new
					// value of 60 against a current 50 gives 1.2 and counts as needed.
					return (newGemValue / (double)currentGemValue) >= this.Settings.EquipGemsReplaceMinDifference / 100d + 1.0;
			}
		}

		/// <summary>
		/// Destination-specific exceptions come first, then epics, item types and enchantment; gem
		/// rules come last, and non-gems reaching the end are allowed.
		/// </summary>
		bool IsAllowedToDispose(Item item, DisposeType typ) {
			var isWitch = typ == DisposeType.Witch;
			var isToilet = typ == DisposeType.Toilet;
			// check exceptions
			if (typ == DisposeType.BlackSmith && !this.Account.Blacksmith.IsAllowedToDismantle(item)) {
				return false;
			}
			if (isWitch && !Account.Server.Witch.CanUseItem(item, Account.EventEffects)) {
				return false;
			}
			if (isToilet && item.Stinks) {
				return false;
			}

			if (item.isEpic && Settings.SellIgnoreEpics) {
				return false;
			}

			switch (item.Position) {
				case ItemType.Potion:
					if (isToilet) {
						return false;
					}
					// Potions are protected by SellIgnoreBottles unless they are Potion objects
					// that are not useful to the account.
					if ((item is not Potion p || p.IsUsefulFor(this.Account)) && Settings.SellIgnoreBottles) {
						return false;
					}
					break;
				case ItemType.PetItem:
					if (Settings.SellIgnorePets || isToilet) {
						return false;
					}
					break;
				case ItemType.QuickSandGlass:
				case ItemType.HeartOfDarkness:
				case ItemType.WheelOfFortuneV2:
					// These item types are never disposed of.
					return false;
			}
			if (item.Enchantment != Enchantment.None && Settings.SellIgnoreEnchanted) {
				return false;
			}

			// finally check the type
			if (item is not Gem gem) {
				return true;
			}
			if (gem.GemType is GemType.Legendary && Settings.SellIgnoreOnlyLegendaryGems) {
				return false;
			}
			// The toilet accepts gems regardless of SellIgnoreGems and the black-gem setting; only
			// the legendary rule applies.
			if (isToilet) {
				return true;
			}
			if (Settings.SellIgnoreGems) {
				return false;
			}
			if (gem.GemType is GemType.All && Settings.SellIgnoreOnlyBlackGems) {
				return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Returns the first non-reserved empty slot after freeing one, or null when that fails.
		/// </summary>
		public BagPosition? MakeFreeSlot() {
			if (!MakeFreeSlots(1)) {
				return null;
			}
			return this.FreeSlot;
		}

		public bool MakeFreeSlots(int requiredSlots) {
			ArgumentOutOfRangeException.ThrowIfNegative(requiredSlots);
			if (FreeSlots.Count() >= requiredSlots) {
				return true;
			}
			// With 5 slots and KeepFree 1, at most 4 slots can be requested; larger requests
			// return false without any action.
			if (requiredSlots > Items.Length - KeepFree) {
				// we cant create that amount of slots
				return false;
			}
			// Each step is followed by a check so that later, costlier steps run only when needed.
			Account.Taskers.Potion.DoUsePotions();
			if (FreeSlots.Count() >= requiredSlots) {
				return true;
			}
			Account.Taskers.Item.DoEquipping();
			if (FreeSlots.Count() >= requiredSlots) {
				return true;
			}
			Account.Taskers.Blacksmith.DoDismantling();
			if (FreeSlots.Count() >= requiredSlots) {
				return true;
			}

			// Does nothing unless SellItems is enabled.
			Sell(requiredSlots);

			return FreeSlots.Count() >= requiredSlots;
		}

		private void Sell(int requiredSlots) {
			if (!Settings.SellItems) {
				return;
			}
			Sell(Settings.SellMostExpensiveItem ? SellStrategy.MostValuable : SellStrategy.LessValuableBoost, requiredSlots);
		}

		/// <summary>
		/// Each position is dismantled when allowed; otherwise it goes to the witch, which ends the
		/// whole call, or to a randomly chosen store when both stores exist.
		/// </summary>
		public void Sell(params BagPosition[] positions) {
			foreach (var pos in positions) {
				if (this[pos] is not { } item) {
					continue;
				}
				var blacksmith = Account.Blacksmith;
				if (blacksmith.IsAllowedToDismantle(item)) {
					var res = blacksmith.Dismantle(item, pos);
					if (res is not null && !res.IsError) {
						continue;
					}

					Warn(string.Format(Properties.Resources.LogShopDismantleSkipped, item.Position.ToLocalizedString()), LogSource.Shop);
				}
				if (Witch.IsWitchAvailable(Account.Level) && Account.Server.Witch.CanUseItem(item, Account.EventEffects)) {
					Info(string.Format(Properties.Resources.HexeStattLaden, pos), LogSource.Shop);
					Witch.DropItem(Account, [pos]);
					return;
				} else if (Account.CharmStore is { } charmStore && Account.WeaponStore is { } weaponStore) {
					// Picks the charm store or the weapon store with roughly equal chance.
					if (Random.Shared.Next() % 2 == 0) {
						charmStore.Sell(pos);
					} else {
						weaponStore.Sell(pos);
					}
				}
			}
		}

		public void SellForMoney(BagPosition position) {
			if (this[position] is not Item item) {
				return;
			}

			// Skips dismantling; if the witch drop fails, the item falls back to the weapon store,
			// then the charm store.
			if (Witch.IsWitchAvailable(Account.Level) && Account.Server.Witch.CanUseItem(item, Account.EventEffects)) {
				Info(string.Format(Properties.Resources.HexeStattLaden, position), LogSource.Shop);
				if (Witch.DropItem(Account, [position])) {
					return;
				}
			}
			if (Account.WeaponStore is { } weaponStore) {
				weaponStore.Sell(position);
				return;
			}
			if (Account.CharmStore is { } charmStore) {
				charmStore.Sell(position);
			}
		}

		public Response Equip(BagPosition pos) {
			if (this[pos] is not { } item) {
				// An empty slot yields an error response without sending the equip command.
				return Response.CreateErrorResponse(this.Account, "No item", new PollCommand());
			}
			return this.Account.Send(new EquipCommand(pos, item));
		}


		public IEnumerable<(BagPosition Position, T Item)> GetItems<T>(Predicate<T> predicate) where T : Item {
			// The as-cast plus the is-T test drop empty slots and items of other types; positions
			// keep their original bag index.
			return Items.Select((item, index) => (Position: new BagPosition(index), Item: item as T))
				.Where(kv => kv.Item is T a && predicate(a))
				.Select(kv => (kv.Position, (T)kv.Item!));
		}

		public IEnumerable<(BagPosition Position, T Item)> GetItems<T>() where T : Item {
			return GetItems<T>(_ => true);
		}

	}
}
