// Stand-in for the game server (cmd.php): one character's state, kept in memory by GameServer.
// Plain start values; the commands in GameCommands.cs change them.
using TorleLix.Common;

namespace TorleLix.Stubs;

/// <summary>A quest on offer in the tavern, as the adventure list carries it; its item (questofferitems), if any, is won at its end.</summary>
public sealed record GameQuest(int Location, int MonsterId, int Seconds, long Silver, long Duration, long Xp, int AluPercent, long[]? Item = null);

/// <summary>A reward mail: status 0 unread, 1 read, 2 claimed; its reward as a reward code and amount.</summary>
public sealed record GameRewardMail(long Id, int Type, string Name, long Received, long Until, long Code, long Amount)
{
    public int Status { get; set; }
}

/// <summary>A daily or event task: task type, progress, target, points it gives once done.</summary>
public sealed record GameTaskState(int Type, long Current, long Target, long Points);

/// <summary>A task reward chest: the points it needs and its reward as a reward code and amount.</summary>
public sealed record GameChest(int RequiredPoints, long Code, long Amount)
{
    public bool Opened { get; set; }
}

/// <summary>A combat log entry: the opponent (a guild for guild fights), subject 1 won or 0 lost, type (0 arena, 2 guild fight).</summary>
public sealed record GameCombatLog(long Id, string Name, string Subject, int Type, long Sent, bool Saved = false);

/// <summary>A mail in the character's inbox.</summary>
public sealed record GameMail(long Id, string From, string Subject, string Text, long Sent)
{
    public bool Read { get; set; }
}

public sealed class GameCharacter
{
    public GameCharacter(string name, int playerId)
    {
        Name = name;
        PlayerId = playerId;
        Equipment[ItemEquipPos.Weapon] = GameItems.Equip(ItemType.Weapon, ClassType.Warrior, 1, 20, 40, 30, 5, 5, 25, 10, 900);
        Equipment[ItemEquipPos.Helmet] = GameItems.Equip(ItemType.Helmet, ClassType.Warrior, 2, 150, 0, 20, 4, 4, 20, 8, 700);
        Equipment[ItemEquipPos.Torso] = GameItems.Equip(ItemType.Torso, ClassType.Warrior, 3, 200, 0, 25, 5, 5, 22, 9, 800);
        Bag.Add(GameItems.Equip(ItemType.Shoes, ClassType.Warrior, 4, 100, 0, 15, 3, 3, 12, 6, 500));
        Bag.Add(GameItems.Equip(ItemType.Ring, ClassType.All, 5, 0, 0, 6, 6, 6, 6, 6, 300));
        Bag.Add(GameItems.Equip(ItemType.Hand, ClassType.Mage, 6, 50, 0, 2, 2, 12, 5, 2, 200));
        for (var i = 0; i < 3; i++) Quests.Add(NewQuest(i));
        Mails.Add(new GameMail(1, "admin", "Welcome", "Welcome to the game.", Now - 3600));
        Pets[0] = 10;
    }

    public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public string Name { get; }
    public int PlayerId { get; }

    /// <summary>SHA-1 of password and hash constant, when the character was made with a password.</summary>
    public string? PasswordKey { get; set; }

    /// <summary>The hash and login count of the first login, for a character made by that login.</summary>
    public (string Hash, string Count)? FirstLogin { get; set; }

    public string? SessionId { get; set; }
    public string CryptoId { get; set; } = "";
    public int LoginCount { get; set; } = 1;

    // Character save
    public int Level { get; set; } = 100;
    public long Experience { get; set; } = 1000;
    public long ExperienceForNextLevel { get; set; } = 100000;
    public long Honor { get; set; } = 500;
    public int Rank { get; set; } = 1000;
    public ClassType Class { get; set; } = ClassType.Warrior;
    public RaceType Race { get; set; } = RaceType.Human;
    public long[] BaseAttributes { get; } = [300, 100, 100, 300, 100];
    public long[] BonusAttributes { get; } = [0, 0, 0, 0, 0];
    public int Mount { get; set; }
    public long MountEnd { get; set; }
    public long NextFreeDungeon { get; set; }
    public long NextFreePetDungeon { get; set; }

    // Resources (gold in silver)
    public long Silver { get; set; } = 100_000_00;
    public long Mushrooms { get; set; } = 50;
    public long LuckyCoins { get; set; } = 10;
    public long Hourglasses { get; set; } = 5;
    public long Metal { get; set; } = 1000;
    public long Arcane { get; set; } = 100;

    // Tavern
    public double Alu { get; set; } = 100;
    public int UsedBeer { get; set; }
    /// <summary>Beers the tavern offers a day (the save's Account.OwnBeerOnOffer).</summary>
    public int BeerOnOffer { get; set; } = 10;
    /// <summary>Happy hour: quests may be skipped with mushrooms (key skipallow).</summary>
    public bool SkipAllowed { get; set; }
    public GameExpedition Expedition { get; } = new();
    public List<GameQuest> Quests { get; } = [];
    public int ActiveQuest { get; set; }
    public string AdventurePreference { get; set; } = "b";
    public ActionType Action { get; set; } = ActionType.None;
    public long ActionDetail { get; set; }
    public long BusyUntil { get; set; }
    public long WagesPerHourSilver => 10_00L * Level;
    public int ArenaXp { get; set; } = 20;

    // Items: bag slots (null = empty) and equipment, as item records.
    public List<long[]?> Bag { get; } = [];
    public Dictionary<ItemEquipPos, long[]> Equipment { get; } = [];
    public List<long[]> WeaponShop { get; } = GameItems.Shop(ItemType.Weapon, 6);
    public List<long[]> CharmShop { get; } = GameItems.Shop(ItemType.Amulet, 6);

    // Toilet
    public int ToiletLevel { get; set; } = 1;
    public int ToiletMana { get; set; }
    public int ToiletManaMax { get; set; } = 100;
    public int ToiletSacrifices { get; set; } = 1;
    public bool ToiletUsedToday { get; set; }

    // Dice game
    public int DiceGamesLeft { get; set; } = 10;
    public int DiceMaxGames { get; set; } = 10;
    public long DiceNextFree { get; set; }
    public int[] Dice { get; set; } = new int[5];

    // Witch and blacksmith
    public ItemType WitchWanted { get; set; } = ItemType.Ring;
    public long WitchCollected { get; set; }
    public long WitchRequired { get; set; } = 100;
    public long WitchEnchantments { get; set; }
    public int DismantleLeft { get; set; } = 5;

    /// <summary>The mannequin's items by slot, once a used mannequin item unlocked it (null: locked).</summary>
    public Dictionary<ItemEquipPos, long[]>? Mannequin { get; set; }

    // World boss: the event's start and end (0 none), the character's state once joined. The
    // catapult breaks at WbCatapultBreaks (0 none); the tower's segments have the health left.
    public long WbStart { get; set; }
    public long WbEnd { get; set; }
    public bool WbJoined { get; set; }
    public long WbCatalysts { get; set; } = 30;
    public long WbCatapultBreaks { get; set; }
    public long WbBattleChests { get; set; } = 1;
    public long[] WbDailyChests { get; } = [1, 0];
    public int WbSegment { get; set; } = 1;
    public int WbWeakPoint { get; set; } = 2;
    public long[] WbSegmentHealth { get; } = [1000, 1000, 1000];

    // Mail
    public List<GameMail> Mails { get; } = [];
    public List<GameCombatLog> CombatLog { get; } = [];

    // Dungeons: progress of the light and shadow dungeons (-1 locked, else floors done)
    public int[] LightProgress { get; } = Enumerable.Range(0, 16).Select(i => i < 3 ? 0 : -1).ToArray();
    public int[] ShadowProgress { get; } = Enumerable.Repeat(-1, 16).ToArray();

    // Portals: the server day (day of the year) of the last demon and class portal fight, 0 none
    public int PortalDay { get; set; } = DateTime.UtcNow.AddDays(-1).DayOfYear;
    public int PortalLevel { get; set; }
    public int ClassPortalDay { get; set; }
    public int ClassPortalLevel { get; set; }

    // Rewards: wheel of fortune, reward mails, advent calendar, daily and event tasks
    public int WheelType { get; set; } = 1;
    public int WheelMaxTurns { get; set; } = 20;
    public int WheelTurnsToday { get; set; }
    public long WheelNextFree { get; set; }
    public List<GameRewardMail> RewardMails { get; } = [];
    /// <summary>The pending advent calendar reward as (reward code, amount), or null.</summary>
    public (long Code, long Amount)? AdventReward { get; set; }
    public List<GameTaskState> DailyTasks { get; } = [];
    public List<GameChest> DailyChests { get; } = [];
    public List<GameTaskState> EventTasks { get; } = [];
    public List<GameChest> EventChests { get; } = [];
    /// <summary>The character's id at the web shop (key sfhomeid).</summary>
    public string SfHomeId => $"home-{PlayerId}";

    // Legendary dungeon: the event (theme 0 none) and the character's run in it
    public int LdTheme { get; set; }
    public long LdStart { get; set; }
    public long LdEnd { get; set; }
    public long LdClose { get; set; }
    public LegendaryDungeonStage LdStage { get; set; } = LegendaryDungeonStage.NotEntered;
    public int LdFloor { get; set; }
    public DoorType[] LdDoors { get; set; } = [DoorType.Monster1, DoorType.Wood];
    public RoomType LdRoom { get; set; } = RoomType.Unknown;

    // Fortress: building levels by FortressBuildingType, storage, units (count per FortressUnitType - 1)
    public int[] FortressLevels { get; } = [5, 5, 5, 5, 3, 2, 1, 1, 1, 1, 1, 1, 0];
    public int FortressUpgrade { get; set; } // building type + 1, 0 none
    public long FortressUpgradeFinish { get; set; }
    public long FortressUpgradeBegan { get; set; }
    public long GemSearchFinish { get; set; }
    public long[] FortressSaved { get; } = [1000, 1000];
    public long[] FortressInBuilding { get; } = [200, 200, 100];
    public long FortressResourceTime { get; set; } = Now;
    public int[] FortressUnitCount { get; } = [10, 5, 5];
    /// <summary>The player id of the fortress opponent on offer (0 none), and when the next free new one may be asked for.</summary>
    public long FortressEnemy { get; set; }
    public long FortressNextFreeEnemy { get; set; }
    public int[] FortressUnitLevel { get; } = [5, 5, 5];

    // Pets: level and feeds of the 100 pets
    public int[] Pets { get; } = new int[PetCollection.PetCount];
    public int[] PetsFed { get; } = new int[PetCollection.PetCount];
    public int[] Fruits { get; } = [3, 3, 3, 3, 3];
    /// <summary>Pet arena (GamePets.cs): habitats fought today (PetClass - 1), the opponent, the next free fight.</summary>
    public long[] PetFightsDone { get; } = new long[5];
    public (long Id, long LevelTotal, long PetCount) PetEnemy { get; set; } = (7, 5, 1);
    public long PetNextFreeFight { get; set; }
    /// <summary>Pet dungeon monsters beaten a habitat (GamePets.cs); a habitat without a pet has its dungeon locked.</summary>
    public long[] PetDungeonWins { get; } = new long[5];
    /// <summary>Whether the habitat (PetClass - 1, twenty pets each) has a pet.</summary>
    public bool HasPetIn(int habitat) => Pets.Skip(habitat * 20).Take(20).Any(level => level > 0);
    /// <summary>Features waiting to be unlocked (unlockfeature: UnlockableFeatureType, pet index - 1 or 0).</summary>
    public List<(int Type, int SubType)> Unlockable { get; } = [];
    public bool PetNest { get; set; }

    // World boss, underworld, guild and legendary dungeon: what the commands received touched.
    public Dictionary<string, int> Counters { get; } = [];

    /// <summary>The character's guild (GameGuild.cs), null if none.</summary>
    public GameGuild? Guild { get; set; }

    /// <summary>The character's underworld (GameUnderworld.cs), null if none.</summary>
    public GameUnderworld? Underworld { get; set; }

    private static int questSeed;

    public GameQuest NewQuest(int slot)
    {
        var n = Interlocked.Increment(ref questSeed);
        var seconds = 300 + 60 * (n % 5);
        return new GameQuest(1 + n % 21, 100 + n, seconds, 1000_00 + 100_00L * (n % 7), seconds, 500 + 50 * (n % 9), 20 + slot);
    }

    public int AddToBag(long[] item)
    {
        var free = Bag.FindIndex(i => i is null);
        if (free >= 0) { Bag[free] = item; return free; }
        if (Bag.Count >= BagSize) return -1;
        Bag.Add(item);
        return Bag.Count - 1;
    }

    /// <summary>Slots of the bag: 5 and one a treasury level (as the program counts them).</summary>
    public int BagSize => 5 + FortressLevels[(int)FortressBuildingType.Treasury];

    public long[]? BagAt(int i) => i >= 0 && i < Bag.Count ? Bag[i] : null;
}

/// <summary>Item records written through the program's Item.Rec* layout.</summary>
public static class GameItems
{
    public static long[] Equip(ItemType type, ClassType cls, int model, int armorOrMin, int max,
        int str, int dex, int intel, int con, int luck, long sellSilver)
    {
        var r = new long[Item.RecordSize];
        r[Item.RecType] = (long)type;
        r[Item.RecClass] = (long)cls;
        r[Item.RecModel] = model;
        r[Item.RecArmorOrMinDamage] = armorOrMin;
        r[Item.RecMaxDamage] = max;
        r[Item.RecStrength] = str;
        r[Item.RecDexterity] = dex;
        r[Item.RecIntelligence] = intel;
        r[Item.RecConstitution] = con;
        r[Item.RecLuck] = luck;
        r[Item.RecSellPrice] = sellSilver;
        return r;
    }

    public static List<long[]> Shop(ItemType type, int count) =>
        Enumerable.Range(0, count).Select(i => Equip(i % 2 == 0 ? type : ItemType.Belt, ClassType.Warrior, 10 + i,
            type == ItemType.Weapon ? 30 + i : 100 + i, type == ItemType.Weapon ? 60 + i : 0, 40 + i, 10, 10, 40 + i, 20, 2000 + 100 * i)).ToList();

    public static long[] Empty() => new long[Item.RecordSize];
}
