namespace TorleLix.Common;

/// <summary>
/// Legendary dungeon data
/// </summary>
public sealed class LegendaryDungeon : IEquatable<LegendaryDungeon>
{
    #region Properties

    /// <summary>
    /// Current health
    /// </summary>
    public long CurrentHp { get; set; }

    /// <summary>
    /// Health before battle in current event
    /// </summary>
    public long PreBattleHp { get; set; }

    /// <summary>
    /// Max health
    /// </summary>
    public long MaxHp { get; set; }

    /// <summary>
    /// Health status value
    /// </summary>
    public long HealthStatus { get; set; }

    /// <summary>
    /// Current event stats
    /// </summary>
    public Stats Stats { get; set; } = new(0, 0, 0, 0, 0);

    /// <summary>
    /// Total stats
    /// </summary>
    public TotalStats TotalStats { get; set; } = new(0, 0, 0, 0, 0);

    /// <summary>
    /// Three blessing slots
    /// </summary>
    public DungeonEffect[] Blessings { get; set; } = new DungeonEffect[3];

    /// <summary>
    /// Three curse slots
    /// </summary>
    public DungeonEffect[] Curses { get; set; } = new DungeonEffect[3];

    /// <summary>
    /// Current stage of the dungeon
    /// </summary>
    public LegendaryDungeonStage Stage { get; set; }

    /// <summary>
    /// Current floor number
    /// </summary>
    public uint CurrentFloor { get; set; }

    /// <summary>
    /// Max floor reached
    /// </summary>
    public uint MaxFloor { get; set; }

    /// <summary>
    /// Dungeon keys available
    /// </summary>
    public uint Keys { get; set; }

    /// <summary>
    /// Time when healing started
    /// </summary>
    public DateTime? HealingStart { get; set; }

    /// <summary>
    /// The merchant's shop offers
    /// </summary>
    public List<MerchantOffer> MerchantOffers { get; set; } = [];

    /// <summary>
    /// Gems chosen by the player
    /// </summary>
    public List<GemOfFate> ActiveGems { get; set; } = [];

    /// <summary>
    /// Cost of a ¼ HP heal
    /// </summary>
    public uint HealQuarterCost { get; set; }

    /// <summary>
    /// The two doors to choose from (only meaningful in DoorSelect stage)
    /// </summary>
    public Door[] Doors { get; set; } = [new(), new()];

    /// <summary>
    /// Type of the current room (only meaningful in room stages)
    /// </summary>
    public RoomType RoomType { get; set; }

    /// <summary>
    /// Last encounter, if any
    /// </summary>
    public RoomEncounter? Encounter { get; set; }

    /// <summary>
    /// Items awaiting decision to claim or skip
    /// </summary>
    public List<Item> PendingItems { get; set; } = [];

    /// <summary>
    /// Gems available to pick (not yet active)
    /// </summary>
    public List<GemOfFate> AvailableGems { get; set; } = [];

    #endregion

    #region GetRoomStatus

    /// <summary>
    /// Converts the raw stage into the next action needed during room interaction
    /// </summary>
    public RoomStatus GetRoomStatus() => Stage switch
    {
        LegendaryDungeonStage.RoomInteracted => RoomStatus.Interacted,
        LegendaryDungeonStage.RoomSpecial    => RoomStatus.Special,
        LegendaryDungeonStage.RoomFinished   => RoomStatus.Finished,
        _                                    => RoomStatus.Entered
    };

    #endregion

    #region GetHealingHealthPercent

    /// <summary>
    /// Estimates healing percentage from elapsed whole minutes since healing started (24h per 100%)
    /// </summary>
    public int GetHealingHealthPercent()
        => (int)Math.Clamp((long)(DateTime.Now - (HealingStart ?? DateTime.MinValue)).TotalMinutes * MaxHpHealed, 0, 100);

    #endregion

    /// <summary>
    /// This is 100 / 1440, so each whole elapsed minute adds about 0.0694 percent and a full day
    /// reaches 100. For example, 720 minutes gives 50. Minutes are truncated before the multiply
    /// and the result is clamped to 0–100. With no start time, elapsed time is measured from
    /// DateTime.MinValue and reads as 100.
    /// </summary>
    const double MaxHpHealed = 0.06944444444444445;

    #region Update

    /// <summary>
    /// Maps raw server values into this instance.
    /// </summary>
    public void Update(long[] data)
    {
        // Index 0 is not read. At gives 0 for any index past the end, so a short reply zeroes
        // these fields instead of throwing.
        HealthStatus = At(data, 1);
        CurrentHp         = At(data, 2);
        PreBattleHp       = At(data, 3);
        MaxHp             = At(data, 4);

        // Each slot's value at 11 to 13 packs two numbers: the quotient and the remainder by
        // 10000. For example, 30025 splits into 3 and 25.
        for (var i = 0; i < 3; i++)
        {
            var blessingHi = At(data, 11 + i);
            Blessings[i] = DungeonEffect.Parse(At(data, 5 + i), blessingHi / 10000, At(data, 42 + i), blessingHi % 10000);
        }

        // Curse high values are not contiguous: slot 0 sits at 14, and slots 1 and 2 at 40 and 41,
        // because 15 to 39 carry stage, floors, doors, encounter, traps and keys.
        for (var i = 0; i < 3; i++)
        {
            var hiIdx = i switch { 0 => 14, 1 => 40, _ => 41 };
            var hi = At(data, hiIdx);
            Curses[i] = DungeonEffect.Parse(At(data, 8 + i), hi / 10000, At(data, 45 + i), hi % 10000);
        }

                // Codes the enum does not define come back from FromInt as -1 rather than as
                // another member.
                Stage        = data.Length > 15 ? LegendaryDungeonParser.FromInt<LegendaryDungeonStage>(data[15]) : LegendaryDungeonStage.Unknown;
        // Negative values are floored to 0 before the uint cast, which would otherwise wrap them
        // to huge floor numbers.
        CurrentFloor = (uint)(data.Length > 17 ? Math.Max(0L, data[17]) : 0L);
        MaxFloor     = (uint)(data.Length > 18 ? Math.Max(0L, data[18]) : 0L);

        // Index 19 holds the first door type in DoorSelect and the room type otherwise. The branch
        // not taken leaves its property at the last value it read.
        if (Stage == LegendaryDungeonStage.DoorSelect)
        {
            for (var i = 0; i < 2; i++)
            {
                // Door i reads its type from 19 + i and its trap from 25 + i.
                Doors[i] = new Door(
                    data.Length > 19 + i ? LegendaryDungeonParser.FromInt<DoorType>(data[19 + i]) : DoorType.Unknown,
                    ParseTrap(data, 25 + i));
            }
        }
        else
            RoomType = data.Length > 19 ? LegendaryDungeonParser.FromInt<RoomType>(data[19]) : RoomType.Unknown;

        // A reply too short to hold index 22 passes 999 rather than the 0 that At would give.
        Encounter = RoomEncounter.Parse(data.Length > 22 ? data[22] : 999L);

        Keys = (uint)(data.Length > 39 ? Math.Max(0L, data[39]) : 0L);
    }

    #endregion

    #region Snapshot / Equals

    /// <summary>
    /// Captures a point-in-time copy so callers can compare across updates
    /// </summary>
    public LegendaryDungeon Snapshot() => new()
    {
        Stats            = Stats with { },
        TotalStats       = TotalStats with { },
        CurrentHp        = CurrentHp,
        PreBattleHp      = PreBattleHp,
        MaxHp            = MaxHp,
        Blessings        = (DungeonEffect[])Blessings.Clone(),
        Curses           = (DungeonEffect[])Curses.Clone(),
        Stage            = Stage,
        CurrentFloor     = CurrentFloor,
        MaxFloor         = MaxFloor,
        Keys             = Keys,
        HealQuarterCost  = HealQuarterCost,
        MerchantOffers   = [.. MerchantOffers],
        ActiveGems       = [.. ActiveGems],
        Doors            = [Doors[0] with { }, Doors[1] with { }],
        RoomType         = RoomType,
        Encounter        = Encounter,
        PendingItems     = [.. PendingItems],
        AvailableGems    = [.. AvailableGems],
        HealthStatus     = HealthStatus,
        HealingStart     = HealingStart
    };

    /// <summary>
    /// Compares all fields that can change independently of each other
    /// </summary>
    public bool Equals(LegendaryDungeon? other)
    {
        if (other is null)
            return false;

        // Lists and arrays compare element by element in order, so the same offers or gems in
        // another order count as a change.
        return CurrentHp == other.CurrentHp
               && PreBattleHp == other.PreBattleHp
               && MaxHp == other.MaxHp
               && Stage == other.Stage
               && CurrentFloor == other.CurrentFloor
               && MaxFloor == other.MaxFloor
               && Keys == other.Keys
               && HealQuarterCost == other.HealQuarterCost
               && HealthStatus == other.HealthStatus
               && HealingStart == other.HealingStart
               && Stats == other.Stats
               && TotalStats == other.TotalStats
               && Blessings.SequenceEqual(other.Blessings)
               && Curses.SequenceEqual(other.Curses)
               && Doors.SequenceEqual(other.Doors)
               && RoomType == other.RoomType
               && Encounter == other.Encounter
               && MerchantOffers.SequenceEqual(other.MerchantOffers)
               && ActiveGems.SequenceEqual(other.ActiveGems)
               && AvailableGems.SequenceEqual(other.AvailableGems)
               && PendingItemsEqual(other);
    }

    /// <summary>
    /// Object equality override
    /// </summary>
    public override bool Equals(object? obj) => obj is LegendaryDungeon other && Equals(other);

    /// <summary>
    /// Equality operator
    /// </summary>
    public static bool operator ==(LegendaryDungeon? left, LegendaryDungeon? right)
        => left is null ? right is null : left.Equals(right);

    /// <summary>
    /// Inequality operator
    /// </summary>
    public static bool operator !=(LegendaryDungeon? left, LegendaryDungeon? right)
        => !(left == right);

    /// <summary>
    /// Hash of the comparable fields
    /// </summary>
    public override int GetHashCode()
    {
        // Only scalar fields are hashed, and each is also compared in Equals, so equal instances
        // hash alike. The fields are mutable, so an instance must not change while it is a key in
        // a hashed collection.
        var hash = new HashCode();
        hash.Add(CurrentHp);
        hash.Add(PreBattleHp);
        hash.Add(MaxHp);
        hash.Add(Stage);
        hash.Add(CurrentFloor);
        hash.Add(MaxFloor);
        hash.Add(Keys);
        hash.Add(HealQuarterCost);
        hash.Add(HealthStatus);
        hash.Add(HealingStart);
        hash.Add(RoomType);
        hash.Add(Encounter);
        return hash.ToHashCode();
    }

    /// <summary>
    /// Compares pending items by identifier
    /// </summary>
    private bool PendingItemsEqual(LegendaryDungeon other)
    {
        // Only count, order and Identifier are compared. Other differences between pending items
        // do not make two states unequal.
        if (PendingItems.Count != other.PendingItems.Count)
            return false;
        for (var i = 0; i < PendingItems.Count; i++)
        {
            if (PendingItems[i].Identifier != other.PendingItems[i].Identifier)
                return false;
        }

        return true;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Reads a value at the specified index, returning 0 if out of range
    /// </summary>
    static long At(long[] data, int idx) => data.Length > idx ? data[idx] : 0L;

    /// <summary>
    /// Parses a trap value at the specified index, returning null if zero, undefined or out of range
    /// </summary>
    static DoorTrap? ParseTrap(long[] data, int idx)
    {
        // Zero and negative codes mean no trap. The value is narrowed to int before the defined
        // check.
        var raw = At(data, idx);
        return raw <= 0 || !Enum.IsDefined(typeof(DoorTrap), (DoorTrap)(int)raw) ? null : (DoorTrap)(int)raw;
    }
    #endregion
}
