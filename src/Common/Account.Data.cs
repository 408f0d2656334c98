/*
 * Turns the server's numeric lists into the account's state. Each update method first checks that
 * its list is long enough and returns unchanged when it is short. It then copies values by the
 * index constants, converting server times with Server.GetLocalTime and silver into gold. Portal
 * attempt times are derived from the last attack day against the server clock.
 */
using TorleLix.Commands;

namespace TorleLix.Common;

/// <summary>
/// The own character's game state and the parsers that <see cref="Response"/> hands it to. The
/// layouts of the server lists are defined here once (the stand-in game server writes the same):
/// ownplayersavecharacter = the <see cref="OtherPlayer"/> Save* layout (0-39), then the Own*
/// values; resources = the Res* values; characterstatus = the Status* values; charactergroup = the
/// Group* values; arena = the Arena* values; dice = the dice game status (DiceGame.Update). Times
/// are unix seconds of the server clock, gold is in silver (1/100 gold).
/// </summary>
public partial class Account
{
    /// <summary>
    /// The Own* indexes continue after the shared Save* layout. OwnSaveSize is one past the highest
    /// Own* index and is the shortest list updateFromCharacterSave accepts.
    /// </summary>
    public const int OwnAlu = 40, OwnUsedBeer = 41, OwnMountEnd = 42, OwnNextFreeDungeon = 43,
        OwnNextFreePetDungeon = 44, OwnBeerOnOffer = 45, OwnSaveSize = 46;
    /// <summary>
    /// ResSize is one past ResSouls, so updateResources needs all seven values.
    /// </summary>
    public const int ResMushrooms = 0, ResGold = 1, ResLuckyCoins = 2, ResQuickSandGlass = 3, ResMetal = 4,
        ResArcane = 5, ResSouls = 6, ResSize = 7;
    /// <summary>
    /// Each *Size constant is the length below which the matching update method ignores the whole
    /// list.
    /// </summary>
    public const int StatusAction = 0, StatusActionDetail = 1, StatusBusyUntil = 2, StatusSize = 3;
    public const int GroupJoined = 0, GroupRemainingPetBattles = 1, GroupNextFreePetBattle = 2, GroupSize = 3;
    /// <summary>
    /// ArenaXp is compared against the list's Count instead of a size constant, so any non-empty
    /// arena list updates ArenaXP.
    /// </summary>
    public const int ArenaXp = 0;

    private double gold;
    private int mushrooms;

    public Bag Bag { get; }
    public Blacksmith Blacksmith { get; }
    public Tavern Tavern { get; }
    public Toilet Toilet { get; }
    public Underworld Underworld { get; }
    public MailBox Mailbox { get; }
    public WheelOfFortune WheelOfFortune { get; }
    public Achievements Achievements { get; }
    public DungeonCollection DungeonCollection { get; }
    public Calendar Calendar { get; } = new();
    public Tasks Tasks { get; } = new();
    public LegendaryDungeonEvent LegendaryDungeon { get; } = new();
    public Fortress Fortress { get; }
    public PetCollection PetCollection { get; }
    public DiceGame DiceGame { get; }
    public IdleGame IdleGame { get; } = new();
    public Hellevator Hellevator { get; } = new();
    public WorldBoss WorldBoss { get; }
    public WeaponStore? WeaponStore { get; set; }
    public CharmStore? CharmStore { get; set; }
    public Equipment? Manequin { get; set; }
    public EnumMap<CompanionClass, Companion>? Companions { get; set; }
    public Dungeon? DemonPortal => DungeonCollection[DungeonType.Portal];

    public double Gold
    {
        get => gold;
        // The setter goes through SetTrackedField rather than a plain assignment, so
        // updateResources writes Gold the same tracked way.
        set => this.SetTrackedField(ref gold, value);
    }

    public int Mushrooms
    {
        get => mushrooms;
        set => this.SetTrackedField(ref mushrooms, value);
    }

    public long QuickSandGlassAmount { get; set; }

    /// <summary>
    /// Adventure points (thirst) left today, 0 to <see cref="Tavern.MAX_ALU"/> and more with beer.
    /// </summary>
    public double ALU { get; set; }
    public int UsedBeer { get; set; }
    public DateTime BusyUntil { get; set; }
    public ActionType CurrentAction { get; set; }
    public int WorkHours { get; set; }
    public double WagesPerHour { get; set; }
    public DateTime MountEnd { get; set; }
    public DateTime NextFreeDungeon { get; set; }
    public DateTime NextFreePetDungeon { get; set; }
    public int LastPortalAttackDay { get; set; }
    public int? LastClassPortalAttackDay { get; set; }
    public DateTime JoinedGuild { get; set; }
    public int GuildRemainingPetBattles { get; set; }
    public DateTime GuildNextFreePetBattle { get; set; }
    public int Aura => Toilet.AuraLevel;
    public EventEffect EventEffects { get; set; }
    public EventNamed Event { get; set; }
    public EventStatus? SpecialEvent { get; set; }
    public Reward? AdventReward { get; set; }
    public List<UnlockableFeature> UnlockableFeatures { get; } = new();
    public long WebShopID { get; set; }
    public string? SfHomeId { get; set; }
    public string? PaymentString { get; set; }

    /// <summary>
    /// The demon portal can be fought once a server day.
    /// </summary>
    public DateTime NextPortalAttempt() => NextDayAttempt(LastPortalAttackDay);

    /// <summary>
    /// Without a recorded class portal day, MaxValue is returned, so no class portal attempt ever
    /// comes due.
    /// </summary>
    public DateTime NextClassPortalAttempt() => LastClassPortalAttackDay is { } day ? NextDayAttempt(day) : DateTime.MaxValue;

    private DateTime NextDayAttempt(int lastDay)
    {
        var serverNow = Server.CurrentTime;
        // If the last attack fell on today's server day of year, the next attempt is the next
        // server midnight shifted by Server.TimeDiff; otherwise it is now. Example: last day 120
        // on server day 120 gives tomorrow's midnight plus the difference, while server day 121
        // gives DateTime.Now. Only the day of year is compared.
        return lastDay == serverNow.DayOfYear ? serverNow.Date.AddDays(1) + Server.TimeDiff : DateTime.Now;
    }

    public void updateFromCharacterSave(long[] data)
    {
        // A list shorter than OwnSaveSize is ignored whole, leaving every value as it was.
        if (data.Length < OwnSaveSize)
            return;
        PlayerID = (int)data[OtherPlayer.SavePlayerId];
        Level = (int)data[OtherPlayer.SaveLevel];
        Experience = data[OtherPlayer.SaveExperience];
        ExperienceForNextLevel = data[OtherPlayer.SaveExperienceForNextLevel];
        Honor = data[OtherPlayer.SaveHonor];
        Rank = (int)data[OtherPlayer.SaveRank];
        Armor = (int)data[OtherPlayer.SaveArmor];
        MinDamageBase = data[OtherPlayer.SaveMinDamage];
        MaxDamageBase = data[OtherPlayer.SaveMaxDamage];
        // An unknown mount number leaves Mount null instead of storing an undefined enum value.
        Mount = Enum.IsDefined((Mount)data[OtherPlayer.SaveMount]) ? (Mount)data[OtherPlayer.SaveMount] : null;
        PortalLifeBonus = (int)data[OtherPlayer.SavePortalLifeBonus];
        PortalDamageBonus = (int)data[OtherPlayer.SavePortalDamageBonus];
        Gladiator = (int)data[OtherPlayer.SaveGladiator];
        // Class and race come from the lower bits of their slots, which are read through the
        // number's text form.
        Class = (ClassType)SFTools.LowerBits(data[CharacterImage.SG_CLASS].ToString());
        Race = (RaceType)SFTools.LowerBits(data[CharacterImage.SG_RACE].ToString());
        foreach (var skill in Enum.GetValues<Skilltype>())
        {
            // The offset subtracts one, so the skill whose enum value is 1 reads the first slot of
            // each block. The base and bonus blocks are indexed the same way.
            BaseAttributes[skill] = data[OtherPlayer.SaveBaseAttributes + (int)skill - 1];
            BonusAttributes[skill] = data[OtherPlayer.SaveBonusAttributes + (int)skill - 1];
        }
        ALU = data[OwnAlu];
        UsedBeer = (int)data[OwnUsedBeer];
        Tavern.BeerOnOffer = (int)data[OwnBeerOnOffer];
        MountEnd = Server.GetLocalTime(data[OwnMountEnd]);
        NextFreeDungeon = Server.GetLocalTime(data[OwnNextFreeDungeon]);
        NextFreePetDungeon = Server.GetLocalTime(data[OwnNextFreePetDungeon]);
    }

    /// <summary>
    /// The resources list; <paramref name="cmd"/> is the command the values answer.
    /// </summary>
    public void updateResources(string res, ICommand cmd)
    {
        var data = SFTools.MakeLongList(res);
        // A short list is logged at debug level with the command it answered, then dropped, so no
        // partial update happens.
        if (data.Length < ResSize)
        {
            Log.Debug($"Short resources list after {cmd.CommandName()}", LogSource.RequestResponse);
            return;
        }
        Mushrooms = (int)data[ResMushrooms];
        // The server sends silver; dividing by 100.0 gives gold with a fraction, so 12345 becomes
        // 123.45.
        Gold = data[ResGold] / 100.0;
        WheelOfFortune.LuckyCoins = (int)data[ResLuckyCoins];
        QuickSandGlassAmount = data[ResQuickSandGlass];
        Blacksmith.Metal = (int)data[ResMetal];
        Blacksmith.Arcane = (int)data[ResArcane];
        Underworld.Resources[UnderworldResourceType.Souls].Saved = data[ResSouls];
    }

    public void updateFromCharacterStatus(long[] data)
    {
        if (data.Length < StatusSize)
            return;
        // Action numbers that are not defined become ActionType.None.
        CurrentAction = Enum.IsDefined((ActionType)data[StatusAction]) ? (ActionType)data[StatusAction] : ActionType.None;
        // WorkHours is refreshed only while working. For other actions the detail value is ignored
        // and the previous hours remain.
        if (CurrentAction == ActionType.Work)
            WorkHours = (int)data[StatusActionDetail];
        BusyUntil = Server.GetLocalTime(data[StatusBusyUntil]);
    }

    public void updateFromCharacterGroup(long[] data)
    {
        if (data.Length < GroupSize)
            return;
        JoinedGuild = Server.GetLocalTime(data[GroupJoined]);
        GuildRemainingPetBattles = (int)data[GroupRemainingPetBattles];
        GuildNextFreePetBattle = Server.GetLocalTime(data[GroupNextFreePetBattle]);
    }

    public void updateFromArena(List<string> data)
    {
        if (data.Count > ArenaXp)
            ArenaXP = data[ArenaXp].ConvertToInt32(0);
    }

    /// <summary>
    /// The numbers are joined with slashes into the text form that DiceGame.Update parses.
    /// </summary>
    public void updateFromDice(long[] data) => DiceGame.Update(string.Join("/", data));
}
