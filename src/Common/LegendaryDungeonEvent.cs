namespace TorleLix.Common;

/// <summary>
/// Root container for Legendary Dungeon state; aggregates data from separate server commands
/// </summary>
public sealed class LegendaryDungeonEvent
{
    #region Properties

    /// <summary>
    /// Theme identifier
    /// </summary>
    public long? Theme { get; set; }

    /// <summary>
    /// Event start time
    /// </summary>
    public DateTime? Start { get; set; }

    /// <summary>
    /// Event end time
    /// </summary>
    public DateTime? End { get; set; }

    /// <summary>
    /// Final close time
    /// </summary>
    public DateTime? Close { get; set; }

    /// <summary>
    /// The player's active dungeon; null when not entered
    /// </summary>
    public LegendaryDungeon? Active { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Computes the logical status from current data and local time
    /// </summary>
    public LegendaryDungeonStatus GetStatus()
    {
        var now = DateTime.Now;
        // A missing Start or Close counts as unavailable. All times here are local, matching what
        // GetTime produces.
        if (Start is not { } s || s > now)
            return LegendaryDungeonStatus.Unavailable;
        if (Close is not { } cl || cl < now)
            return LegendaryDungeonStatus.Unavailable;
        // A null theme, or one below 1, makes the event unavailable.
        if (Theme is not >= 1)
            return LegendaryDungeonStatus.Unavailable;

        var active = Active;
        // Without an active dungeon, entry is offered only before End. Between End and Close the
        // event reads as unavailable.
        if (active == null)
            return End is { } e && e > now
                ? LegendaryDungeonStatus.NotEntered
                : LegendaryDungeonStatus.Unavailable;

        // Pending loot outranks every stage, so it must be claimed or skipped before the stage is
        // acted on.
        if (active.PendingItems.Count > 0)
            return LegendaryDungeonStatus.TakeItem;

        return active.Stage switch
        {
            LegendaryDungeonStage.Unknown       => LegendaryDungeonStatus.Unknown,
            LegendaryDungeonStage.NotEntered    => LegendaryDungeonStatus.NotEntered,
            LegendaryDungeonStage.DoorSelect    => LegendaryDungeonStatus.DoorSelect,
            LegendaryDungeonStage.RoomSpecial   => active.RoomType == TorleLix.Common.RoomType.BossRoom
                                                    ? LegendaryDungeonStatus.PickGem
                                                    : LegendaryDungeonStatus.Room,
            LegendaryDungeonStage.RoomReady 
            or LegendaryDungeonStage.RoomInteracted 
            or LegendaryDungeonStage.RoomReInteracted 
            or LegendaryDungeonStage.RoomFinished
                                                => LegendaryDungeonStatus.Room,
            LegendaryDungeonStage.Healing       => LegendaryDungeonStatus.Healing,
            LegendaryDungeonStage.Finished      => LegendaryDungeonStatus.Ended,
            _                                   => LegendaryDungeonStatus.Unknown
        };
    }

    /// <summary>
    /// Interprets a dungeonschedule response and updates the event times
    /// </summary>
    public void UpdateTime(string raw, Server server)
    {
        // [0] theme
        // [1] event start time
        // [2] event end time
        // [3] event close time 
        var ev = SFTools.MakeLongList(raw); 
        Theme = ev[0];
        // GetTime yields null for a missing or non-positive value.
        Start = GetTime(ev, 1, server);
        End   = GetTime(ev, 2, server);
        Close = GetTime(ev, 3, server);
    }

    /// <summary>
    /// Decodes a dungeonenter response into the active dungeon
    /// </summary>
    public void UpdateMain(string raw)
    {
        var data = SFTools.MakeLongList(raw);
        // One instance collects data from several replies. Update overwrites only the fields it
        // reads, so items, offers, gems and stats survive.
        Active ??= new LegendaryDungeon();
        Active.Update(data);
        // Healing is counted from the first reply that shows it; any other stage ends it.
        if (Active.Stage == LegendaryDungeonStage.Healing)
            SetHealingStart(Active.HealingStart ?? DateTime.Now);
        else
            Active.HealingStart = null;
    }

    /// <summary>
    /// Clears all pending items from the active dungeon
    /// </summary>
    public void ClearPendingItems() => Active?.PendingItems.Clear();

    /// <summary>
    /// Decodes a dungeonitems response and caches them in the active dungeon
    /// </summary>
    public void UpdatePendingItems(string raw, Server server)
    {
        // The first value is the amount of pending items
        var data = SFTools.MakeList(raw);
        Active ??= new LegendaryDungeon();
        // This is cleared before the empty check, so an empty reply means nothing is pending.
        Active.PendingItems.Clear();
        if (data.Count == 0)
            return;
        var count = SFTools.ConvertToInt32(data[0], 0);
        for (var i = 0; i < count; i++)
        {
            // 19 entries per item
            var pos = 1 + i * 19;
            // Item i starts at 1 + 19·i, so item 2 starts at 39. A truncated record ends the loop,
            // so fewer items than the count may be stored.
            if (pos + 19 > data.Count)
                break;
            Active.PendingItems.Add(Item.parseItem(data, pos, server));
        }
    }

    /// <summary>
    /// Decodes a dungeonstats response and updates the active dungeon
    /// </summary>
    public void UpdateStats(string raw) => (Active ??= new LegendaryDungeon()).Stats = Stats.Parse(SFTools.MakeLongList(raw));

    /// <summary>
    /// Decodes a dungeonstatstotal response and updates the active dungeon
    /// </summary>
    public void UpdateStatsTotal(string raw) => (Active ??= new LegendaryDungeon()).TotalStats = TotalStats.Parse(SFTools.MakeLongList(raw));

    /// <summary>
    /// Decodes the merchant offer list (groups of three values) into the active dungeon.
    /// </summary>
    public void UpdateMerchant(string raw)
    {
        var data = SFTools.MakeLongList(raw);
        Active ??= new LegendaryDungeon();
        Active.MerchantOffers.Clear();
        // A trailing partial triple is ignored, and offers that parse to null are dropped. For
        // example, 7 values yield at most 2 offers.
        for (var i = 0; i + 3 <= data.Length; i += 3)
        {
            var offer = MerchantOffer.Parse(data.Skip(i).Take(3).ToArray());
            if (offer != null)
                Active.MerchantOffers.Add(offer);
        }
    }

    /// <summary>
    /// Decodes the 1/4-heal cost into the active dungeon
    /// </summary>
    public void UpdateHealCost(string raw) => (Active ??= new LegendaryDungeon()).HealQuarterCost =
        (uint)Math.Clamp(SFTools.ConvertToInt64(raw), 0, uint.MaxValue);

    /// <summary>
    /// Decodes the gem state: groups of six values;
    /// the first three groups are active gems, the rest the available choices
    /// </summary>
    public void UpdateSoulStones(string raw)
    {
        var data = SFTools.MakeLongList(raw);
        Active ??= new LegendaryDungeon();
        // Leftover values short of six are ignored. For example, 30 values make 5 groups: 3 active
        // and 2 available.
        var groups = new List<long[]>();
        for (var i = 0; i + 6 <= data.Length; i += 6)
            groups.Add(data.Skip(i).Take(6).ToArray());

        // Null parses are dropped, so fewer than three active gems may remain and the later ones
        // move up.
        Active.ActiveGems    = groups.Take(3).Select(GemOfFate.Parse).Where(g => g != null).Cast<GemOfFate>().ToList();
        Active.AvailableGems = groups.Skip(3).Select(GemOfFate.Parse).Where(g => g != null).Cast<GemOfFate>().ToList();
    }

    /// <summary>
    /// Sets the healing start time on the active dungeon when known
    /// </summary>
    public void SetHealingStart(DateTime? start)
    {
        // A null start is ignored, so an earlier known start is kept.
        if (start.HasValue)
            (Active ??= new LegendaryDungeon()).HealingStart = start;
    }

    /// <summary>
    /// Converts a server timestamp from a value array to a local DateTime
    /// </summary>
    static DateTime? GetTime(long[] vals, int idx, Server server) =>
        vals.Length > idx && vals[idx] > 0
            ? server.GetLocalTime(vals[idx])
            : null;

    #endregion
}
