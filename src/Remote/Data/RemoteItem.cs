/*
 * Flattens a game Item into plain serializable fields. Optional fields are filled only when they
 * apply: gem fields for gems, socketed-gem fields for items holding a gem, damage for weapons,
 * rune fields when a rune is present, and cost fields when the item reports them. The caller
 * passes in whether the item is an upgrade, and the optional blacksmith decides whether the
 * affordability flag is set at all.
 */
using TorleLix.Common;
using System.Collections.Generic;
using System.Text;

namespace TorleLix.Remote.Data
{
    public class RemoteItem : RemoteBaseClass
    {
        [DataMember(true)]
        public string Name { get; set; } = "";
				[Comment("worn and mannequin items only: the equipment slot the item sits in. An assassin's second weapon is a Weapon worn in Shield")]
				[DataMember(true)]
        public ItemEquipPos? EquipSlot { get; set; }
        [Comment("0-based bag slot index, if this item is in the bag")]
        [DataMember(true)]
        public int? BagPosition { get; set; }
        [Comment("what kind of item this is (equip slot, gem, potion, dungeon key, ...)")]
        [DataMember(true)]
        public ItemType Position { get; set; }
        [Comment("file name (without .png) of the game's item artwork, e.g. itm1_51_1_1 - the same naming the game client uses for its item assets. Null for unknown item types")]
        [DataMember(true)]
        public string? ImageId { get; set; }
        [DataMember(true)]
        public ClassType Class { get; set; }
				[DataMember(true)]
        public bool IsEpic { get; set; }
				[DataMember(true)]
        public bool IsLegendary { get; set; }
				[DataMember(true)]
        public bool HasGem { get; set; }
				[Comment("set if this item itself is a gem (Position == Gem)")]
				[DataMember(true)]
        public GemType? GemType { get; set; }
        [DataMember(true)]
        public int? GemValue { get; set; }
        [Comment("type/value of the gem socketed into this item (equip slot items only, not gems themselves)")]
        [DataMember(true)]
        public GemType? SocketedGemType { get; set; }
        [DataMember(true)]
        public int? SocketedGemValue { get; set; }
        [Comment("artwork file name of the socketed gem, see ImageId")]
        [DataMember(true)]
        public string? SocketedGemImageId { get; set; }
        [DataMember(true)]
        public bool CanEquip { get; set; }
        [Comment("true if equipping this (in the bag) would be an upgrade over what's currently worn")]
        [DataMember(true)]
        public bool IsUpgrade { get; set; }
        [Comment("bag items only: the ways the bot itself would get rid of this item with the current settings (Shop, Witch, Toilet, BlackSmith). Empty if the bot keeps it")]
        [DataMember(true)]
        public List<DisposeType>? DisposableBy { get; set; }
        [Comment("bag gems only: the socket the bot would put this gem into, the one it improves the most. Missing if it improves none")]
        [DataMember(true)]
        public RemoteGemTarget? GemTarget { get; set; }
        [Comment("mannequin items only: true if this item would ALSO be a combat-stat upgrade over what's currently worn in the same slot, not just a better rune. Mannequin items are picked purely for rune bonuses, so most will be false here even when IsUpgrade is true")]
        [DataMember(true)]
        public bool IsStatUpgrade { get; set; }
        [DataMember(true)]
        public int Armor { get; set; }
				[Comment("weapon-only")]
				[DataMember(true)]
        public int? MinDmg { get; set; }
        [Comment("weapon-only")]
        [DataMember(true)]
        public int? MaxDmg { get; set; }
        [DataMember(true)]
        public int Strength { get; set; }
        [DataMember(true)]
        public int Dexterity { get; set; }
        [DataMember(true)]
        public int Intelligence { get; set; }
        [DataMember(true)]
        public int Constitution { get; set; }
        [DataMember(true)]
        public int Luck { get; set; }
        [DataMember(true)]
        public Enchantment Enchantment { get; set; }
        [DataMember(true)]
        public int UpgradeCount { get; set; }
        [DataMember(true)]
        public double SellPrice { get; set; }
        [DataMember(true)]
        public bool IsWashed { get; set; }
        [Comment("rune bonus type, mainly relevant for mannequin items")]
        [DataMember(true)]
        public RuneType? RuneType { get; set; }
        [DataMember(true)]
        public int? RuneValue { get; set; }
        [Comment("metal/arcane cost of the next blacksmith upgrade for this item; null if it's already at the max upgrade count or can't be equipped at all")]
        [DataMember(true)]
        public long? UpgradeCostMetal { get; set; }
        [DataMember(true)]
        public long? UpgradeCostArcane { get; set; }
        [Comment("true if there's enough metal/arcane saved up right now to pay for the next upgrade - only set when the item came from the character's own equipment (not the bag or mannequin)")]
        [DataMember(true)]
        public bool? CanAffordUpgrade { get; set; }
        [Comment("metal/arcane cost of adding a gem socket at the blacksmith; null if the item already has a socket or can't get one (shields)")]
        [DataMember(true)]
        public long? SocketCostMetal { get; set; }
        [DataMember(true)]
        public long? SocketCostArcane { get; set; }

        /// <summary>
        /// Leaves every property at its default: Name empty, the flags false and all nullable
        /// fields null.
        /// </summary>
        public RemoteItem() : base(nameof(RemoteItem))
        {
        }

        /// <summary>
        /// blacksmith, if given, is used to tell whether the next upgrade can be afforded right now
        /// </summary>
        public RemoteItem(Item item, int? bagPosition = null, bool isUpgrade = false, Blacksmith? blacksmith = null, bool isStatUpgrade = false) : base(nameof(RemoteItem))
        {
            BagPosition = bagPosition;
            // A null item name becomes an empty string, so Name is never null.
            Name = item.Name ?? "";
            Position = item.Position;
            // The item's Identifier is passed through unchanged as its artwork name.
            ImageId = item.Identifier;
            Class = item.Class;
            IsEpic = item.isEpic;
            IsLegendary = item.isLegendary;
            HasGem = item.Gem is not null;
            // These branches exclude each other. A gem item fills GemType and GemValue, and the
            // socketed-gem fields are read only for items that are not gems themselves.
            if (item is Gem itemGem)
            {
                GemType = itemGem.GemType;
                GemValue = itemGem.Value;
            }
            else if (item.Gem is { } itemGem2)
            {
                SocketedGemType = itemGem2.GemType;
                SocketedGemValue = itemGem2.Value;
                // The socketed gem's artwork name is built here from its GemIdentifier in a fixed
                // pattern, unlike ImageId, which is taken directly from the item.
                SocketedGemImageId = $"itm15_{itemGem2.GemIdentifier}_1";
            }
            CanEquip = item.CanEqip;
            // Both upgrade flags come from the caller and default to false; nothing here compares
            // the item with worn equipment.
            IsUpgrade = isUpgrade;
            IsStatUpgrade = isStatUpgrade;
            Armor = item.Armor;
            // For any item that is not a weapon, MinDmg and MaxDmg stay null.
            if (item is Weapon itemWeapon)
            {
                MinDmg = itemWeapon.MinDmg;
                MaxDmg = itemWeapon.MaxDmg;
            }
            Strength = item.Strength;
            Dexterity = item.Dexterity;
            Intelligence = item.Intelligence;
            Constitution = item.Constitution;
            Luck = item.Luck;
            Enchantment = item.Enchantment;
            UpgradeCount = item.UpgradeCount;
            SellPrice = item.SellPrice;
            IsWashed = item.IsWashed;
            // Without a rune, RuneType and RuneValue stay null.
            if (item.Rune is { } rune)
            {
                RuneType = rune.RuneType;
                RuneValue = rune.Value;
            }
            // When no upgrade cost is reported, all three upgrade fields stay null.
            if (item.UpgradeCosts() is { } upgradeCosts)
            {
                UpgradeCostMetal = upgradeCosts.Metal;
                UpgradeCostArcane = upgradeCosts.Arcane;
                // CanAffordUpgrade stays null when no blacksmith is passed. It is false when the
                // blacksmith is locked or either currency falls short, so 500 metal and 200 arcane
                // against costs of 400 and 250 gives false.
                if (blacksmith is not null)
                {
                    CanAffordUpgrade = blacksmith.IsUnlocked
                        && blacksmith.Metal >= upgradeCosts.Metal
                        && blacksmith.Arcane >= upgradeCosts.Arcane;
                }
            }
            // SocketCosts is the same call AddSocket uses, so these fields are null in the cases
            // where AddSocket refuses the item as unable to take a socket.
            if (item.SocketCosts() is { } socketCosts)
            {
                SocketCostMetal = socketCosts.Metal;
                SocketCostArcane = socketCosts.Arcane;
            }
        }
    }
}
