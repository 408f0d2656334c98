using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TorleLix.Common;

/// <summary>
/// The settings of one account: its block in the ini file (the block name is the account's
/// identity). Values are read through the validators; an invalid or missing value gives the
/// validator's default. Booleans are stored as 1/0, lists comma-separated, times as hh:mm:ss.
/// </summary>
public class Settings : SettingBase
{
    public Settings(string block)
        : base(block, true, typeof(Settings).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
    {
    }

    public override string this[string key]
    {
        get => GetValue(Block, key);
        set => changeValue(Block, key, value);
    }

    /// <summary>
    /// Asks the ini file to write its pending changes.
    /// </summary>
    public static void Save() => IniFile.Instance.RequestSave();

    /// <summary>
    /// Removes the account's block from the ini file.
    /// </summary>
    public void delete() => IniFile.Instance.RemoveSection(Block);

    #region identity and session

    [Setting("URL", "", false)] [TypeValidation(typeof(string))]
    public string Address { get => Get(); set => Set(value); }

    [Setting("USER", "", false)] [TypeValidation(typeof(string))] [SensitiveUserData]
    public string User { get => Get(); set => Set(value); }

    [Setting("PASSWORD", "", false)] [TypeValidation(typeof(string))] [SensitiveUserData]
    public string Password { get => Get(); set => Set(value); }

    [Setting("AUTOLOGIN", "", true)] [BooleanValidation(false)]
    public bool Autologin { get => Bool(); set => Set(value); }

    [Setting("CAUTIOUS", "", true, true)] [BooleanValidation(false)]
    public bool Cautious => Bool();

    [Setting("LOGINCOUNT", "", false, true)] [NumberValidation(0, int.MaxValue, 0, 1)]
    public int LoginCount { get => Int(); set => Set(value); }

    [Setting("CRYPID", "", false, true)] [TypeValidation(typeof(string), "0-00000000000000")]
    public string tempCryptoID { get => Get(); set => Set(value); }

    [Setting("SID", "", false, true)] [TypeValidation(typeof(string), "00000000000000000000000000000000")] [SensitiveUserData]
    public string SessionID { get => Get(); set => Set(value); }

    [Setting("LOGIN.SSO", "", false)] [BooleanValidation(false)]
    public bool LoginSsoEnabled { get => Bool(); set => Set(value); }

    [Setting("LOGIN.SSO.ACCOUNT", "", false)] [TypeValidation(typeof(string))] [SensitiveUserData]
    public string LoginSsoAccountId { get => Get(); set => Set(value); }

    [Setting("NOTIFY", "", true)] [BooleanValidation(true)]
    public bool Notify => Bool();

    #endregion
    #region tavern, quests, expeditions, city guard

    [Setting("TAVERN", "", true)] [BooleanValidation(true)]
    public bool Tavern => Bool();

    [Setting("TAVERN.QUESTSTART", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan TavernQuestStart => Time();

    [Setting("TAVERN.PREFER_EXPEDITIONS", "", true)] [BooleanValidation(false)]
    public bool PreferExpeditions => Bool();

    [Setting("TAVERN.BEER", "", true)] [NumberValidation(0, 11, 0)]
    public int Beer => Int();

    [Setting("TAVERN.BEER.EVENT_AMOUNT", "", true)] [NumberValidation(0, 11, 0)]
    public int BuyBeerEventAmount => Int();

    [Setting("TAVERN.BEER.EVENTS", "", true)] [EnumValidation(typeof(EventEffect))]
    public EventEffect BuyBeerOnEventEvents => Enum<EventEffect>();

    [Setting("TAVERN.BEER.SEPARATELY", "", true)] [BooleanValidation(false)]
    public bool BuyBeerSeparatly => Bool();

    [Setting("TAVERN.BEER.MIN_MOUNT", "", true)] [NumberValidation(0, 4, 0)]
    public Mount? MinMushMount => Int() is var m and > 0 ? (Mount)m : null;

    [Setting("MIN_MUSHROOMS", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int MinMushrooms => Int();

    [Setting("TAVERN.MODE", "", true)] [EnumValidation(typeof(QuestSelectionMode), (int)QuestSelectionMode.Smart)]
    public QuestSelectionMode QuestSelectionMode => Enum<QuestSelectionMode>();

    [Setting("TAVERN.GOLD.SECONDARY", "", true)] [EnumValidation(typeof(QuestSelectionMode), (int)QuestSelectionMode.XP)]
    public QuestSelectionMode QuestGoldSecondary => Enum<QuestSelectionMode>();

    [Setting("TAVERN.XP.SECONDARY", "", true)] [EnumValidation(typeof(QuestSelectionMode), (int)QuestSelectionMode.Time)]
    public QuestSelectionMode QuestXPSecondary => Enum<QuestSelectionMode>();

    [Setting("TAVERN.TIME.SECONDARY", "", true)] [EnumValidation(typeof(QuestSelectionMode), (int)QuestSelectionMode.XP)]
    public QuestSelectionMode QuestTimeSecondary => Enum<QuestSelectionMode>();

    [Setting("TAVERN.SMART.TYPE", "", true)] [SmartTypeValidation]
    public SmartType SmartType
    {
        get
        {
            var modes = Get().Split(',');
            return new(System.Enum.Parse<QuestSelectionMode>(modes[0]), System.Enum.Parse<QuestSelectionMode>(modes[1]));
        }
    }

    [Setting("TAVERN.SMART.XP_AVERAGE", "", false, true)] [NumberValidation(double.MinValue, double.MaxValue, 2)]
    public double XpAverage { get => Double(); set => Set(value); }

    [Setting("TAVERN.SMART.GOLD_AVERAGE", "", false, true)] [NumberValidation(double.MinValue, double.MaxValue, 2)]
    public double GoldAverage { get => Double(); set => Set(value); }

    [Setting("TAVERN.SMART.QUEST_COUNT", "", false, true)] [NumberValidation(0, long.MaxValue, 0)]
    public long QuestCount { get => (long)Double(); set => Set(value); }

    [Setting("TAVERN.PREFER", "", true)] [TypeValidation(typeof(QuestPreferMode), nameof(PreferMode.Normal), true, ',')]
    public IEnumerable<QuestPreferMode> PreferPriority => Get().Split(',').Select(s => new QuestPreferMode(s)).ToList();

    [Setting("TAVERN.SKIP_ITEM_QUEST", "", true)] [BooleanValidation(false)]
    public bool SkipItemQuest => Bool();

    [Setting("TAVERN.SKIP_QUESTS", "", true)] [BooleanValidation(false)]
    public bool SkipQuests => Bool();

    [Setting("TAVERN.SKIP.GLASS", "", true)] [BooleanValidation(false)]
    public bool SkipQuestsWithGlass => Bool();

    [Setting("TAVERN.SKIP.GLASS_MINUTES", "", true)] [NumberValidation(0, 1440, 0, 10)]
    public int SkipQuestsWithGlassMinutes => Int();

    [Setting("TAVERN.SKIP.MUSHROOMS", "", true)] [BooleanValidation(false)]
    public bool SkipQuestsWithMush => Bool();

    [Setting("ITEMS.MIN_BOOST", "", true)] [NumberValidation(0, 1000, 2)]
    public double MinItemBoostInPercent => Double();

    [Setting("ITEMS.EQUIP_COMPANION", "", true)] [BooleanValidation(true)]
    public bool EquipCompanion => Bool();

    [Setting("TAVERN.USE_MANNEQUIN", "", true)] [BooleanValidation(false)]
    public bool UseManequin => Bool();

    [Setting("TAVERN.INVENTORY_FULL", "", true)] [EnumValidation(typeof(InventoryFullHandling))]
    public InventoryFullHandling TavernInventoryFull => Enum<InventoryFullHandling>();

    [Setting("SKILLS", "", true)] [BooleanValidation(false)]
    public bool Skills => Bool();

    [Setting("SKILLS.TIME", "", true)] [EnumValidation(typeof(SkillTimeMode))]
    public SkillTimeMode SkillTime => Enum<SkillTimeMode>();

    public bool ShouldDoSkilling(SkillTimeMode mode) => SkillTime != SkillTimeMode.Never && SkillTime == mode;

    [Setting("GUILD.UPGRADE_BEFORE_GUARD", "", true)] [BooleanValidation(false)]
    public bool UpgradeGuildBeforeCityGuard => Bool();

    /// <summary>
    /// Gold is donated before a guard duty that actually starts, as the duty earns it back.
    /// </summary>
    public bool ShouldUpgradeGuildBeforeCityGuard(int workHours) => UpgradeGuildBeforeCityGuard && workHours > 0;

    [Setting("TOWNWATCH", "", true)] [BooleanValidation(true)]
    public bool TownWatch => Bool();

    [Setting("TOWNWATCH.EVENT_AWARE", "", true)] [BooleanValidation(false)]
    public bool TownWatchEventAware => Bool();

    [Setting("TOWNWATCH.HOURS", "", true)] [NumberValidation(1, 10, 0, 10)]
    public int TownWatchHours => Int();

    [Setting("TOWNWATCH.WINDOW.START", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan TownWatchWindowStart => Time();

    [Setting("TOWNWATCH.WINDOW.END", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan TownWatchWindowEnd => Time();

    public TimeWindow TownWatchWindow => new(TownWatchWindowStart, TownWatchWindowEnd);

    [Setting("TOWNWATCH.TEN_ARENA_WINS", "", true)] [BooleanValidation(false)]
    public bool NoTownWatchBeforeTenArenaWins => Bool();

    [Setting("EXPEDITION.PREFER_EGG", "", true)] [BooleanValidation(false)]
    public bool ExpeditionPreferEgg => Bool();

    [Setting("EXPEDITION.PREFER_DAILY_TASK", "", true)] [BooleanValidation(false)]
    public bool ExpeditionPreferDailyTask => Bool();

    [Setting("EXPEDITION.LENGTH", "", true)] [EnumValidation(typeof(ExpeditionLengthPreference))]
    public ExpeditionLengthPreference ExpeditionLengthPreference => Enum<ExpeditionLengthPreference>();

    [Setting("EXPEDITION.TYPE_PRIORITY", "", true)] [RegExValidation(ListPattern)]
    public List<ExpeditionLocalized> ExpeditionTypePriority => Enums<ExpeditionThing>().Select(t => new ExpeditionLocalized(t)).ToList();

    [Setting("EXPEDITION.ITEM_PRIORITY", "", true)] [RegExValidation(ListPattern)]
    public IEnumerable<RewardTypeLocalized> ExpeditionItemPriority => Enums<RewardType>().Select(t => new RewardTypeLocalized(t)).ToList();

    [Setting("EXPEDITION.STRATEGY", "", true)] [EnumValidation(typeof(ExpeditionStrategy))]
    public ExpeditionStrategy ExpeditionStrategy => Enum<ExpeditionStrategy>();

    #endregion
    #region items, bag, blacksmith

    [Setting("BAG.KEEP_FREE", "", true)] [NumberValidation(0, 45, 0, 1)]
    public int KeepSlotsFree => Int();

    [Setting("SELL", "", true)] [BooleanValidation(false)]
    public bool SellItems => Bool();

    [Setting("SELL.MOST_EXPENSIVE", "", true)] [BooleanValidation(false)]
    public bool SellMostExpensiveItem => Bool();

    [Setting("SELL.IGNORE_BETTER", "", true)] [BooleanValidation(true)]
    public bool SellIgnoreBetter => Bool();

    [Setting("SELL.IGNORE_BOTTLES", "", true)] [BooleanValidation(true)]
    public bool SellIgnoreBottles => Bool();

    [Setting("SELL.IGNORE_ENCHANTED", "", true)] [BooleanValidation(true)]
    public bool SellIgnoreEnchanted => Bool();

    [Setting("SELL.IGNORE_EPICS", "", true)] [BooleanValidation(true)]
    public bool SellIgnoreEpics => Bool();

    [Setting("SELL.IGNORE_GEMS", "", true)] [BooleanValidation(true)]
    public bool SellIgnoreGems => Bool();

    [Setting("SELL.IGNORE_BLACK_GEMS", "", true)] [BooleanValidation(false)]
    public bool SellIgnoreOnlyBlackGems => Bool();

    [Setting("SELL.IGNORE_LEGENDARY_GEMS", "", true)] [BooleanValidation(false)]
    public bool SellIgnoreOnlyLegendaryGems => Bool();

    [Setting("SELL.IGNORE_PETS", "", true)] [BooleanValidation(true)]
    public bool SellIgnorePets => Bool();

    [Setting("WASH", "", true)] [BooleanValidation(false)]
    public bool WashItems => Bool();

    [Setting("WASH.GEM_WEAPON", "", true)] [BooleanValidation(false)]
    public bool WashItemsGemWeapon => Bool();

    [Setting("WASH.NO_CLASS", "", true)] [BooleanValidation(false)]
    public bool WashItemsNoClass => Bool();

    [Setting("WASH.OTHER_CLASS", "", true)] [BooleanValidation(false)]
    public bool WashItemsOtherClass => Bool();

    [Setting("WASH.OWN_CLASS", "", true)] [BooleanValidation(false)]
    public bool WashItemsOwnClass => Bool();

    [Setting("EQUIP", "", true)] [BooleanValidation(true)]
    public bool EquipBetterItems => Bool();

    [Setting("EQUIP.GEMS", "", true)] [BooleanValidation(true)]
    public bool EquipGems => Bool();

    [Setting("EQUIP.GEMS.MANUAL", "", true)] [BooleanValidation(false)]
    public bool EquipGemsManualSelection => Bool();

    [Setting("EQUIP.GEMS.REPLACE", "", true)] [BooleanValidation(false)]
    public bool EquipGemsReplace => Bool();

    [Setting("EQUIP.GEMS.REPLACE_MIN_DIFFERENCE", "", true)] [NumberValidation(0, 1000, 0, 10)]
    public int EquipGemsReplaceMinDifference => Int();

    [Setting("EQUIP.GEMS.TYPES", "", true)] [EnumValidation(typeof(GemType), (int)(GemType.Strength | GemType.Dexterity | GemType.Intelligence | GemType.Constitution | GemType.Luck | GemType.All | GemType.Legendary))]
    public GemType EquipGemType => Enum<GemType>();

    [Setting("EQUIP.MANNEQUIN", "", true)] [BooleanValidation(false)]
    public bool EquipMannequin => Bool();

    [Setting("EQUIP.MANNEQUIN.RUNES", "", true)] [RegExValidation(ListPattern)]
    public List<LocalizedEnum<RuneType>> ManequinRunePrio => Enums<RuneType>().Select(r => new LocalizedEnum<RuneType>(r)).ToList();

    [Setting("EQUIP.RESTRICTION.PLAYER", "", true)] [EnumValidation(typeof(EquipmentRestriction))]
    public LocalizedEnum<EquipmentRestriction> EquipRestrictionPlayer => Enum<EquipmentRestriction>();

    [Setting("EQUIP.RESTRICTION.COMPANION", "", true)] [EnumValidation(typeof(EquipmentRestriction))]
    public LocalizedEnum<EquipmentRestriction> EquipRestrictionCompanion => Enum<EquipmentRestriction>();

    [Setting("BUY", "", true)] [BooleanValidation(false)]
    public bool BuyBetterItems => Bool();

    [Setting("BUY.COMPANION", "", true)] [BooleanValidation(false)]
    public bool BuyBetterItemsCompanion => Bool();

    [Setting("BUY.MUSHROOMS", "", true)] [BooleanValidation(false)]
    public bool BuyBetterItemsMushrooms => Bool();

    [Setting("BUY.MIN_BOOST", "", true)] [NumberValidation(0, 1000, 2, 5)]
    public double MinItemBoughtBoostInPercent => Double();

    [Setting("BUY.MAX_MUSHROOM_PRICE", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int MaxItemMushroomPrice => Int();

    [Setting("BUY.MANNEQUIN", "", true)] [BooleanValidation(false)]
    public bool BuyMannequin => Bool();

    [Setting("WITCH.SELL_INSTANTLY", "", true)] [BooleanValidation(false)]
    public bool SellItemToWitchinstantly => Bool();

    [Setting("ENCHANT", "", true)] [BooleanValidation(false)]
    public bool EnchantItems => Bool();

    [Setting("SAVE_MONEY", "", true)] [BooleanValidation(true)]
    public bool SaveMoney => Bool();

    [Setting("BLACKSMITH.DISMANTLE", "", true)] [BooleanValidation(false)]
    public bool BlackSmithDismantle => Bool();

    [Setting("BLACKSMITH.DISMANTLE.NON_FULL", "", true)] [BooleanValidation(false)]
    public bool BlackSmithDismantleOnNonFullInventory => Bool();

    [Setting("BLACKSMITH.DISMANTLE.MIDNIGHT", "", true)] [BooleanValidation(false)]
    public bool BlackSmithDismantleIgnoreRestrictionsBeforeMidnight => Bool();

    [Setting("BLACKSMITH.DISMANTLE.MULTI_ATTRIBUTE", "", true)] [BooleanValidation(false)]
    public bool BlackSmithDismantleOnlyMultiAttribute => Bool();

    [Setting("BLACKSMITH.DISMANTLE.USE_MAX_PROFIT", "", true)] [BooleanValidation(false)]
    public bool BlackSmithDismantleUseMaxProfit => Bool();

    [Setting("BLACKSMITH.DISMANTLE.MAX_PROFIT", "", true)] [NumberValidation(0, long.MaxValue, 0)]
    public long BlackSmithDismantleMaxProfit => (long)Double();

    [Setting("BLACKSMITH.DISMANTLE.MAX_VALUE_ITEMS", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int BlackSmithDismantleMaxValueItems => Int();

    [Setting("BLACKSMITH.DISMANTLE.MIN_ARCANE", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int BlackSmithDismantleMinArcane => Int();

    [Setting("BLACKSMITH.DISMANTLE.PRIORITY", "", true)] [EnumValidation(typeof(DismantlePriority))]
    public DismantlePriority BlackSmithDismantlePriority => Enum<DismantlePriority>();

    [Setting("BLACKSMITH.UPGRADE.PLAYER", "", true)] [BooleanValidation(false)]
    public bool BlackSmithUpgradePlayer => Bool();

    [Setting("BLACKSMITH.UPGRADE.COMPANION", "", true)] [BooleanValidation(false)]
    public bool BlackSmithUpgradeCompanion => Bool();

    [Setting("BLACKSMITH.UPGRADE.PRIORITY", "", true)] [EnumValidation(typeof(UpgradePriority))]
    public UpgradePriority BlackSmithUpgradePriority => Enum<UpgradePriority>();

    [Setting("BLACKSMITH.UPGRADE.MAX", "", true)] [NumberValidation(0, 20, 0, 20)]
    public int BlackSmithMaxUpgrades => Int();

    [Setting("BLACKSMITH.KEEP_METAL", "", true)] [NumberValidation(0, long.MaxValue, 0)]
    public long BlackSmithKeepMetal => (long)Double();

    [Setting("BLACKSMITH.KEEP_ARCANE", "", true)] [NumberValidation(0, long.MaxValue, 0)]
    public long BlackSmithKeepArcane => (long)Double();

    #endregion
    #region mount, dice, rewards

    [Setting("MOUNT", "", true)] [BooleanValidation(false)]
    public bool BuyMount => Bool();

    [Setting("MOUNT.TYPE", "", true)] [NumberValidation(0, 4, 0, 4)]
    public Mount? Mount => Int() is var m and > 0 ? (Mount)m : null;

    [Setting("MOUNT.LOWER", "", true)] [BooleanValidation(true)]
    public bool BuyLowerMountWhenMushroomsTooLow => Bool();

    [Setting("MOUNT.EXCLUDE_SAVE", "", true)] [BooleanValidation(false)]
    public bool ExcludeMountFromSave => Bool();

    [Setting("MOUNT.EXCLUDE_SAVE_MUSHROOMS", "", true)] [BooleanValidation(false)]
    public bool ExcludeMountFromSaveMushrooms => Bool();

    [Setting("DICE", "", true)] [BooleanValidation(false)]
    public bool DiceGameActive => Bool();

    [Setting("DICE.MAX_GLASS_TRIES", "", true)] [NumberValidation(0, 100, 0)]
    public int DiceGameMaxHourGlassTry => Int();

    [Setting("DICE.MAX_GLASS_TRIES_EPIC", "", true)] [NumberValidation(0, 100, 0)]
    public int DiceGameMaxHourGlassTryEpic => Int();

    [Setting("DICE.SOULS_ON_EPIC", "", true)] [BooleanValidation(false)]
    public bool DiceGamePrioritizeSoulsOnEpicEvent => Bool();

    [Setting("DICE.PRIORITY", "", true)] [RegExValidation(ListPattern)]
    public IEnumerable<LocalizedEnum<DiceType>> DiceGamePriority => Enums<DiceType>().Select(d => new LocalizedEnum<DiceType>(d)).ToList();

    [Setting("LUCKYTURN", "", true)] [BooleanValidation(true)]
    public bool LuckyTurn => Bool();

    [Setting("LUCKYTURN.MUSHROOMS", "", true)] [BooleanValidation(false)]
    public bool LuckyTurnForMush => Bool();

    [Setting("LUCKYTURN.MAX_PER_DAY", "", true)] [NumberValidation(0, 21, 0, 1)]
    public int MaxLuckyTurnsPerDay => Int();

    [Setting("LUCKYTURN.MIN_COINS", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int MinLuckyCoins => Int();

    [Setting("REWARD.ADVENT_CALENDAR", "", true)] [BooleanValidation(true)]
    public bool CollectAdventCalendar => Bool();

    [Setting("REWARD.MAIL", "", true)] [BooleanValidation(true)]
    public bool OpenRewardMail => Bool();

    [Setting("REWARD.TASKS", "", true)] [BooleanValidation(true)]
    public bool OpenTaskRewards => Bool();

    [Setting("REWARD.FREE_MUSHROOM", "", true)] [BooleanValidation(true)]
    public bool CollectFreeMushroom => Bool();

    #endregion
    #region dungeons, pets, toilet

    [Setting("DUNGEON.SAVE_REPORT", "", true)] [BooleanValidation(false)]
    public bool DungeonSaveFightReport => Bool();

    [Setting("LEGENDARY_DUNGEON", "", true)] [BooleanValidation(false)]
    public bool LegendaryDungeonActive => Bool();

    [Setting("LEGENDARY_DUNGEON.FARM_KEYS", "", true)] [BooleanValidation(false)]
    public bool LegendaryDungeonFarmKeys => Bool();

    [Setting("LEGENDARY_DUNGEON.LOW_HP_ENTRY", "", true)] [BooleanValidation(false)]
    public bool LegendaryDungeonLowHpEntry => Bool();

    [Setting("LEGENDARY_DUNGEON.MIN_HEALING", "", true)] [NumberValidation(0, 100, 0, 80)]
    public int LegendaryDungeonMinHealingPercent => Int();

    [Setting("PETS.FEED", "", true)] [EnumValidation(typeof(PetFeedMode))]
    public PetFeedMode PetsFeedMode => Enum<PetFeedMode>();

    [Setting("PETS.FEED.IGNORE", "", true)] [EnumValidation(typeof(ExcludeClass))]
    public ExcludeClass PetsFeedIgnore => Enum<ExcludeClass>();

    /// <summary>
    /// Pet numbers per element: one comma list per element (Shadow first), the lists joined by '/'.
    /// </summary>
    [Setting("PETS.FEED.PRIORITY", "", true)] [RegExValidation(@"^[\d,/]*$")]
    public string PetFeedingPriority => Get();

    public IEnumerable<int> GetPetFeedingPriority(PetClass element)
        => (PetFeedingPriority.Split('/').ElementAtOrDefault((int)element - 1) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);

    [Setting("PETS.FEED.MAX_ENABLE", "", true)] [BooleanValidation(false)]
    public bool PetFeedMaxAmountEnable => Bool();

    [Setting("PETS.FEED.MAX", "", true)] [NumberValidation(0, 1000, 0)]
    public int PetFeedMaxAmount => Int();

    [Setting("PETS.EGGS", "", true)] [BooleanValidation(false)]
    public bool PetsUseEggs => Bool();

    [Setting("PETS.ARENA", "", true)] [BooleanValidation(false)]
    public bool PetArenaEnable => Bool();

    [Setting("JUICE", "", true)] [BooleanValidation(false)]
    public bool JuiceEnable => Bool();

    [Setting("JUICE.MIN.SHADOW", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int JuiceMinShadow => Int();

    [Setting("JUICE.MIN.LIGHT", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int JuiceMinLight => Int();

    [Setting("JUICE.MIN.EARTH", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int JuiceMinEarth => Int();

    [Setting("JUICE.MIN.FIRE", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int JuiceMinFire => Int();

    [Setting("JUICE.MIN.WATER", "", true)] [NumberValidation(0, int.MaxValue, 0)]
    public int JuiceMinWater => Int();

    [Setting("JUICE.SHADOW", "", true)] [EnumValidation(typeof(JuiceBehaviour))]
    public LocalizedEnum<JuiceBehaviour> JuiceBehaviourShadow => Enum<JuiceBehaviour>();

    [Setting("JUICE.LIGHT", "", true)] [EnumValidation(typeof(JuiceBehaviour))]
    public LocalizedEnum<JuiceBehaviour> JuiceBehaviourLight => Enum<JuiceBehaviour>();

    [Setting("JUICE.EARTH", "", true)] [EnumValidation(typeof(JuiceBehaviour))]
    public LocalizedEnum<JuiceBehaviour> JuiceBehaviourEarth => Enum<JuiceBehaviour>();

    [Setting("JUICE.FIRE", "", true)] [EnumValidation(typeof(JuiceBehaviour))]
    public LocalizedEnum<JuiceBehaviour> JuiceBehaviourFire => Enum<JuiceBehaviour>();

    [Setting("JUICE.WATER", "", true)] [EnumValidation(typeof(JuiceBehaviour))]
    public LocalizedEnum<JuiceBehaviour> JuiceBehaviourWater => Enum<JuiceBehaviour>();

    [Setting("TOILET", "", true)] [BooleanValidation(true)]
    public bool Toilet => Bool();

    [Setting("TOILET.FLUSH", "", true)] [BooleanValidation(false)]
    public bool ToiletFlush => Bool();

    [Setting("TOILET.FLUSH_SELL", "", true)] [BooleanValidation(false)]
    public bool ToiletFlushSell => Bool();

    [Setting("TOILET.PREFER_GEMS", "", true)] [BooleanValidation(false)]
    public bool ToiletPreferGems => Bool();

    [Setting("TOILET.SELL", "", true)] [BooleanValidation(false)]
    public bool ToiletSell => Bool();

    [Setting("TOILET.SELL_EPIC_AFTER_23", "", true)] [BooleanValidation(false)]
    public bool ToiletSellEpicAfter23 => Bool();

    [Setting("TOILET.WAIT_NON_GEM_UNTIL_23", "", true)] [BooleanValidation(false)]
    public bool ToiletWaitNonGemUntil23 => Bool();

    #endregion
    #region guild

    [Setting("GUILD.FIGHTS", "", true)] [BooleanValidation(false)]
    public bool GuildFights => Bool();

    [Setting("GUILD.FIGHTS.ATTACK", "", true)] [BooleanValidation(true)]
    public bool GuildFightsAttack => Bool();

    [Setting("GUILD.FIGHTS.DEFENSE", "", true)] [BooleanValidation(true)]
    public bool GuildFightsDef => Bool();

    [Setting("GUILD.FIGHTS.RAID", "", true)] [BooleanValidation(true)]
    public bool GuildFightsRaid => Bool();

    [Setting("GUILD.FIGHTS.FAVORITES", "", true)] [TypeValidation(typeof(string))]
    public string[] GuildFightsFavoriteGuilds { get => Get().Split(',', StringSplitOptions.RemoveEmptyEntries); set => Set(value); }

    [Setting("GUILD.FIGHT1", "", true)] [BooleanValidation(false)]
    public bool StartGuildFight1 => Bool();

    [Setting("GUILD.FIGHT2", "", true)] [BooleanValidation(false)]
    public bool StartGuildFight2 => Bool();

    [Setting("GUILD.FIGHT1.TIME", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan StartGuildFightsTime1 => Time();

    [Setting("GUILD.FIGHT2.TIME", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan StartGuildFightsTime2 => Time();

    [Setting("GUILD.RAID", "", true)] [BooleanValidation(false)]
    public bool StartGuildRaid { get => Bool(); set => Set(value); }

    [Setting("GUILD.RAID.TIME", "", true)] [TypeValidation(typeof(DateTime), "0001-01-01T00:00:00")]
    public DateTime StartGuildRaidDateTime => DateTime.Parse(Get(), CultureInfo.InvariantCulture);

    [Setting("GUILD.RAID.REOCCURING", "", true)] [BooleanValidation(false)]
    public bool StartReoccuringGuildRaid => Bool();

    [Setting("GUILD.RAID.REOCCURING.DAY", "", true)] [EnumValidation(typeof(DayOfWeek))]
    public DayOfWeek StartReoccuringGuildRaidDay => Enum<DayOfWeek>();

    [Setting("GUILD.RAID.REOCCURING.TIME", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan StartReoccuringGuildRaidTime => Time();

    [Setting("GUILD.MIN_WAIT", "", true)] [NumberValidation(0, 1440, 0, 1)]
    public int GuildMinWaitTime => Int();

    [Setting("GUILD.MAX_WAIT", "", true)] [NumberValidation(0, 1440, 0, 30)]
    public int GuildMaxWaitTime => Int();

    [Setting("GUILD.PORTAL", "", true)] [BooleanValidation(false)]
    public bool GuildPortal { get => Bool(); set => Set(value); }

    [Setting("GUILD.PORTAL.AFTER_QUESTS", "", true)] [BooleanValidation(false)]
    public bool GuildPortalAfterQuests => Bool();

    [Setting("GUILD.HYDRA", "", true)] [BooleanValidation(false)]
    public bool GuildHydra => Bool();

    [Setting("GUILD.HYDRA.AFTER_QUESTS", "", true)] [BooleanValidation(false)]
    public bool GuildHydraAfterQuests => Bool();

    [Setting("GUILD.HYDRA.RUSH_BEFORE_MIDNIGHT", "", true)] [BooleanValidation(false)]
    public bool GuildHydraRushBeforeMidnight => Bool();

    #endregion
    #region fortress

    [Setting("FORTRESS.ATTACKS", "", true)] [BooleanValidation(false)]
    public bool FortressAttacks => Bool();

    [Setting("FORTRESS.ATTACK.TYPE", "", true)] [EnumValidation(typeof(FortressAttackType))]
    public FortressAttackType FortressAttackType => Enum<FortressAttackType>();

    [Setting("FORTRESS.ATTACK.SOLDIER_MODIFIER", "", true)] [NumberValidation(0, 1000, 0)]
    public int FortressAttackSoldierPercentModifier => Int();

    [Setting("FORTRESS.ATTACK.ONLY_IF_WORTH", "", true)] [BooleanValidation(false)]
    public bool FortressAttacksOnlyIfWorth => Bool();

    [Setting("FORTRESS.ATTACK.MIN_RESOURCES", "", true)] [BooleanValidation(false)]
    public bool FortressAttacksMinResourcesEnable => Bool();

    [Setting("FORTRESS.ATTACK.MIN_WOOD", "", true)] [NumberValidation(0, 100, 0)]
    public int FortressAttacksMinResourcesWood => Int();

    [Setting("FORTRESS.ATTACK.MIN_STONE", "", true)] [NumberValidation(0, 100, 0)]
    public int FortressAttacksMinResourcesStone => Int();

    [Setting("FORTRESS.ATTACK.MAX_SOLDIERS", "", true)] [NumberValidation(0, 100, 0, 100)]
    public int FortressAttacksMaxSoldiers => Int();

    [Setting("FORTRESS.ATTACK.MIN_START_SOLDIERS", "", true)] [NumberValidation(0, 100, 0, 100)]
    public int FortressAttacksMinStartSoldiers => Int();

    [Setting("FORTRESS.ATTACK.LOOSE_WITH_ONE", "", true)] [BooleanValidation(false)]
    public bool FortressAttackLooseWith1Soldier => Bool();

    [Setting("FORTRESS.ATTACK.LOOSE_WITH_ONE.MIN", "", true)] [NumberValidation(0, 1000, 0)]
    public int FortressAttackLooseWith1SoldierMinSoldiers => Int();

    [Setting("FORTRESS.ATTACK.COMBATLOG_REROLL", "", true)] [BooleanValidation(false)]
    public bool FortressAttackUseCombatlogForReroll => Bool();

    [Setting("FORTRESS.GATHER.EVENT_AWARE", "", true)] [BooleanValidation(false)]
    public bool FortressGatherEventAware => Bool();

    [Setting("FORTRESS.GATHER", "", true)] [EnumValidation(typeof(FortressResourceType))]
    public FortressResourceType GatherFortressItems => Enum<FortressResourceType>();

    [Setting("FORTRESS.GATHER.TIME", "", true)] [TimeSpanValidation(0, 86399000, 3600000)]
    public TimeSpan GatherFortressTime => Time();

    [Setting("FORTRESS.GATHER.STOP_FROM", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan GatherStopFrom => Time();

    [Setting("FORTRESS.GATHER.STOP_UNTIL", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan GatherStopUntil => Time();

    [Setting("FORTRESS.UPGRADE.SOLDIER", "", true)] [BooleanValidation(false)]
    public bool UpgradeFortressSoldier => Bool();

    [Setting("FORTRESS.UPGRADE.MAGICIAN", "", true)] [BooleanValidation(false)]
    public bool UpgradeFortressMagician => Bool();

    [Setting("FORTRESS.UPGRADE.ARCHER", "", true)] [BooleanValidation(false)]
    public bool UpgradeFortressArcher => Bool();

    [Setting("FORTRESS.BUILD.SOLDIER", "", true)] [BooleanValidation(false)]
    public bool BuildFortressSoldier => Bool();

    [Setting("FORTRESS.BUILD.MAGICIANS", "", true)] [BooleanValidation(false)]
    public bool BuildFortressMagicians => Bool();

    [Setting("FORTRESS.BUILD.ARCHER", "", true)] [BooleanValidation(false)]
    public bool BuildFortressArcher => Bool();

    [Setting("FORTRESS.UPGRADE.BUILDING", "", true)] [BooleanValidation(false)]
    public bool UpgradeFortressBuilding => Bool();

    [Setting("FORTRESS.BUILDING_ORDER", "", true)] [EnumValidation(typeof(BuildingOrder))]
    public BuildingOrder FortressBuildingOrder { get => Enum<BuildingOrder>(); set => Set(value); }

    [Setting("FORTRESS.ORDER_PRIORITY", "", true)] [RegExValidation(ListPattern)]
    public List<FortressBuildingType> FortressOrderPriority { get => Enums<FortressBuildingType>(); set => Set(value); }

    [Setting("FORTRESS.GROUP_BONUS", "", true)] [BooleanValidation(false)]
    public bool PreferBuildingGroupBonus => Bool();

    [Setting("FORTRESS.GEMS", "", true)] [BooleanValidation(false)]
    public bool FortressSearchGems => Bool();

    [Setting("FORTRESS.GEMS.LONG_GUARD", "", true)] [BooleanValidation(false)]
    public bool FortressSearchGemsLongGuard => Bool();

    [Setting("FORTRESS.GEMS.SKIP", "", true)] [BooleanValidation(false)]
    public bool FortressSearchGemsEnableSkip => Bool();

    [Setting("FORTRESS.GEMS.SKIP_AT", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan FortressSearchGemsSkipAtTime => Time();

    #endregion
    #region underworld

    [Setting("UNDERWORLD.GATHER", "", true)] [EnumValidation(typeof(UnderworldResourceType))]
    public UnderworldResourceType GatherUnderworldItems => Enum<UnderworldResourceType>();

    [Setting("UNDERWORLD.GATHER.TIME", "", true)] [TimeSpanValidation(0, 86399000, 3600000)]
    public TimeSpan GatherUnderworldTime => Time();

    [Setting("UNDERWORLD.GATHER.STOP_FROM", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan UnderworldGatherStopFrom => Time();

    [Setting("UNDERWORLD.GATHER.STOP_UNTIL", "", true)] [TimeSpanValidation(0, 86399000)]
    public TimeSpan UnderworldGatherStopUntil => Time();

    [Setting("UNDERWORLD.GATHER.EVENT_AWARE", "", true)] [BooleanValidation(false)]
    public bool UnderworldGatherEventAware => Bool();

    [Setting("UNDERWORLD.ATTACKS", "", true)] [EnumValidation(typeof(UnderworldAttackMode))]
    public UnderworldAttackMode UnderworldAttacks => Enum<UnderworldAttackMode>();

    [Setting("UNDERWORLD.ATTACK.FAVORITES", "", true)] [TypeValidation(typeof(string))]
    public string[] UnderworldAttackFavoriteChars { get => Get().Split(',', StringSplitOptions.RemoveEmptyEntries); set => Set(value); }

    [Setting("UNDERWORLD.BUILDING_ORDER", "", true)] [EnumValidation(typeof(BuildingOrder))]
    public BuildingOrder UnderworldBuildingOrder { get => Enum<BuildingOrder>(); set => Set(value); }

    [Setting("UNDERWORLD.ORDER_PRIORITY", "", true)] [RegExValidation(ListPattern)]
    public List<UnderworldBuildingType> UnderworldOrderPriority { get => Enums<UnderworldBuildingType>(); set => Set(value); }

    [Setting("UNDERWORLD.IGNORE_UNIT_BUILDINGS", "", true)] [BooleanValidation(false)]
    public bool IgnoreUnderworldUnitBuildings => Bool();

    [Setting("UNDERWORLD.UPGRADE.BUILDING", "", true)] [BooleanValidation(false)]
    public bool UpgradeUnderworldBuilding => Bool();

    [Setting("UNDERWORLD.UPGRADE.GOBLIN", "", true)] [BooleanValidation(false)]
    public bool UnderworldUpgradeGoblin => Bool();

    [Setting("UNDERWORLD.UPGRADE.TROLL", "", true)] [BooleanValidation(false)]
    public bool UnderworldUpgradeTroll => Bool();

    [Setting("UNDERWORLD.UPGRADE.KEEPER", "", true)] [BooleanValidation(false)]
    public bool UnderworldUpgradeKeeper => Bool();

    [Setting("UNDERWORLD.UPGRADE.KEEP_SOULS", "", true)] [NumberValidation(0, long.MaxValue, 0)]
    public long UnderworldUpgradeUnitsKeepSouls => (long)Double();

    #endregion
    #region world boss

    [Setting("WORLDBOSS", "", true)] [BooleanValidation(false)]
    public bool WorldBossActive => Bool();

    [Setting("WORLDBOSS.LOOT", "", true)] [BooleanValidation(true)]
    public bool WorldBossCollectLoot => Bool();

    [Setting("WORLDBOSS.UPGRADES", "", true)] [BooleanValidation(false)]
    public bool WorldBossBuyUpgrades => Bool();

    [Setting("WORLDBOSS.UPGRADES.PRIORITY", "", true)] [RegExValidation(ListPattern)]
    public List<LocalizedEnum<WorldBossCatapultUpgradeType>>? WorldBossUpgradesPriority => Enums<WorldBossCatapultUpgradeType>().Select(t => new LocalizedEnum<WorldBossCatapultUpgradeType>(t)).ToList();

    [Setting("WORLDBOSS.UPGRADES.MAX_LEVEL", "", true)] [NumberValidation(0, 100, 0, 10)]
    public int WorldBossUpgradesMaxLevel => Int();

    [Setting("WORLDBOSS.PROJECTILES", "", true)] [BooleanValidation(false)]
    public bool WorldBossBuyProjectiles => Bool();

    [Setting("WORLDBOSS.PROJECTILES.PRIORITY", "", true)] [RegExValidation(ListPattern)]
    public List<LocalizedEnum<WorldBossProjectileType>>? WorldBossProjectilePriority => Enums<WorldBossProjectileType>().Select(t => new LocalizedEnum<WorldBossProjectileType>(t)).ToList();

    [Setting("WORLDBOSS.PROJECTILES.MAX", "", true)] [NumberValidation(0, uint.MaxValue, 0, 10)]
    public uint WorldBossProjectilesMaxAmount => (uint)Double();

    [Setting("WORLDBOSS.CATAPULT", "", true)] [BooleanValidation(false)]
    public bool WorldBossBuyCatapult => Bool();

    [Setting("WORLDBOSS.WEAKPOINT", "", true)] [BooleanValidation(false)]
    public bool WorldBossSwapToWeakpoint => Bool();

    [Setting("WORLDBOSS.MOST_DAMAGE", "", true)] [BooleanValidation(false)]
    public bool WorldBossSwapMostDamage => Bool();

    #endregion
    #region value access

    /// <summary>
    /// A comma list of names (or numbers); empty is allowed.
    /// </summary>
    private const string ListPattern = @"^[\w\-]*( *, *[\w\-]+)*$";

    private string Get([CallerMemberName] string name = "") => GetValue(_blockname, _propertyKeyMap[name]);

    private void Set(object value, [CallerMemberName] string name = "") => changeValue(_blockname, _propertyKeyMap[name], value switch
    {
        bool b => b ? "1" : "0",
        double d => d.ToString(CultureInfo.InvariantCulture),
        string s => s,
        System.Collections.IEnumerable list => string.Join(",", list.Cast<object>()),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? ""
    });

    private bool Bool([CallerMemberName] string name = "") => Get(name) == "1";

    private double Double([CallerMemberName] string name = "") => double.Parse(Get(name), CultureInfo.InvariantCulture);

    private int Int([CallerMemberName] string name = "") => (int)Double(name);

    private TimeSpan Time([CallerMemberName] string name = "") => TimeSpan.Parse(Get(name), CultureInfo.InvariantCulture);

    private T Enum<T>([CallerMemberName] string name = "") where T : struct, Enum => System.Enum.Parse<T>(Get(name), true);

    private List<T> Enums<T>([CallerMemberName] string name = "") where T : struct, Enum
        => Get(name).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => System.Enum.TryParse<T>(s, true, out var v) ? v : (T?)null).OfType<T>().ToList();

    #endregion
}
