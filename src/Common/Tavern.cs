namespace TorleLix.Common;

/// <summary>
///     Models the in-game tavern for a single account, tracking ALU,
///     the quests on offer and expeditions, and related behaviour.
/// </summary>
public sealed class Tavern : GameElement
{
    /// <summary>
    ///     The maximum amount of ALU an account can maintain.
    /// </summary>
    public const double MAX_ALU = 100.0;

    /// <summary>
    ///     Number of ALU points granted per beer consumed.
    /// </summary>
    public const double ALU_PER_BEER = 20.0;

    /// <summary>
    ///     Internal backing array for quest slots. Exposed via typed properties.
    /// </summary>
    private readonly Quest[] quests;

    /// <summary>
    ///     Constructs a new <see cref="Tavern" /> for the given <paramref name="acc" />.
    /// </summary>
    /// <param name="acc">The account that owns this tavern instance.</param>
    public Tavern(Account acc)
        : base("Tavern", acc, LogSource.Account)
    {
        // Slots stay null until UpdateFromAdventure fills them, so Quest1 to Quest3 can return
        // null before then; ShortestQuestMinutes guards for that.
        quests = new Quest[3];
        Expeditions = new(acc);
        ShellPlayer = new(acc);
    }

    /// <summary>
    ///     Number of beers currently offered by the tavern.
    /// </summary>
    public int BeerOnOffer { get; internal set; }

    /// <summary>
    ///     The first quest available in the tavern UI.
    /// </summary>
    public Quest Quest1 => quests[0];

    /// <summary>
    ///     The second quest available in the tavern UI.
    /// </summary>
    public Quest Quest2 => quests[1];

    /// <summary>
    ///     The third quest available in the tavern UI.
    /// </summary>
    public Quest Quest3 => quests[2];

    /// <summary>
    ///     Length (in seconds) of the currently selected quest, or zero if none is chosen.
    /// </summary>
    public int QuestLengthSeconds => (int)(ChosenQuest?.AluSec ?? 0);

    /// <summary>
    ///     Read-only view of the three quests in the tavern.
    /// </summary>
    public IReadOnlyList<Quest> Quests => quests;

    /// <summary>
    ///     The currently selected quest, if any (or <c>null</c> if none is chosen).
    /// </summary>
    public Quest? ChosenQuest { get; set; }

    /// <summary>
    ///     Preferred adventure type for this account (quest vs expedition).
    /// </summary>
    public AdventureType? PreferredAdventure { get; set; }

    /// <summary>
    /// Assigned only in the constructor.
    /// </summary>
    public ExpeditionsEvent Expeditions { get; private set; }

    /// <summary>
    ///     The shell player associated with this tavern.
    /// </summary>
    public ShellPlayer ShellPlayer { get; }

    /// <summary>
    ///     Indicates whether a happy hour event is currently active in the tavern.
    /// </summary>
    public bool IsHappyHour { get; set; }

    /// <summary>
    /// Shows the chosen quest's index and its length in minutes, e.g. 450 s -&gt; 7.5; otherwise
    /// the ALU summary.
    /// </summary>
    public override string ToString()
    {
        if (ChosenQuest != null)
        {
            return
                string.Format(Properties.Resources.TavernString,
                    ChosenQuest.Index,
                    ChosenQuest.AluSec / 60.0);
        }

        return AluSummary();
    }

    /// <summary>
    ///     Updates the tavern's internal quest state from the raw server data.
    /// </summary>
    /// <param name="data">Raw numeric response from the game server describing the three quests.</param>
    public void UpdateFromAdventure(long[] data)
    {
        // Three quests of seven values start at index 2, so the last value read is 2 + 2*7 + 6 =
        // 22. A shorter array leaves the previous quests unchanged.
        if (data.Length < 23)
            return;
        
        for (var i = 0; i < quests.Length; i++)
        {
            // Quest i occupies data[2+7i] to data[8+7i], e.g. i=1 -> 9..15: location, monster id,
            // length in seconds (negative for a red quest), gold, duration, xp, ALU cost percent.
            var startIndex = 2 + (i * 7);

            // The sign is dropped, so a negative raw value still yields a positive length in
            // seconds.
            var aluSec = (int)Math.Abs(data[startIndex + 2]);
            var aluGold = (int)data[startIndex + 3];
            var duration = data[startIndex + 4];
            var xp = data[startIndex + 5];
            // The raw cost is a percentage; dividing by MAX_ALU gives a fraction, e.g. 25 -> 0.25.
            var aluCostPerc = data[startIndex + 6] / MAX_ALU;
            
            quests[i] = new(Account,
                            i + 1,
                            duration,
                            aluCostPerc,
                            xp,
                            (QuestLocation)data[startIndex],
                            aluSec,
                            aluGold)
                        { MonsterId = (int)data[startIndex + 1], RedQuest = data[startIndex + 2] < 0 };
        }
    }

    /// <summary>
    ///     Calculates the maximum allowed number of beers based on the beer settings, active events and the mount.
    /// </summary>
    public int MaxAllowedBeer()
    {
        // The event amount replaces the daily Beer setting when any flag in BuyBeerOnEventEvents
        // is set in the account's EventEffects.
        var aluLimit = (Settings.BuyBeerOnEventEvents & Account.EventEffects) > 0 ? Settings.BuyBeerEventAmount : Settings.Beer;
        
        // With no mount, or a mount below MinMushMount, at most one beer is allowed. This path
        // ignores BeerOnOffer, and a zero limit stays zero.
        if (Settings.MinMushMount != null && aluLimit > 0 && (Account.Mount == null || Account.Mount < Settings.MinMushMount))
            return Math.Min(1, aluLimit);
        
        return Math.Min(BeerOnOffer, aluLimit);
    }

    /// <summary>
    ///     Computes how many beers the account is allowed to buy right now, taking into account:
    ///     <list type="bullet">
    ///         <item>Whether the account has a mount configured.</item>
    ///         <item>Already-used beers today.</item>
    ///         <item>Whether the “thirsty wanderer” angelic enchantment applies (giving 1 beer).</item>
    ///         <item>The current number of mushrooms the player has, and any minimum-mushroom reserve.</item>
    ///     </list>
    /// </summary>
    /// <returns>The number of beers that can be legally and safely bought now.</returns>
    public int MaxBuyableBeer()
    {
        // Beers left today, i.e. the allowed total minus those already used; negative once the
        // limit is passed.
        var mushroomLimitedBuyableAlu = MaxAllowedBeer() - Account.UsedBeer;
        
        // Mushrooms above the reserve, e.g. 12 mushrooms with a reserve of 10 leaves 2.
        var minMushroomRestriction = Account.Mushrooms - Settings.MinMushrooms;
        var max = Math.Min(mushroomLimitedBuyableAlu, minMushroomRestriction);

        // When the limits leave nothing, one beer is still allowed, but only if none was used
        // today and ThirstyWanderer is equipped.
        if (max <= 0)
        {
            var nowater = Account.Equipment.HasEnchantment(Enchantment.ThirstyWanderer);

            max = (Account.UsedBeer == 0) & nowater ? 1 : 0;
        }

        // Caps beers so ALU does not pass MAX_ALU, e.g. ALU 55 -> floor(45 / 20) = 2. ALU above
        // 100 gives a negative cap, so the result can drop below zero.
        var remainingAlu = (int)Math.Floor((MAX_ALU - Account.ALU) / ALU_PER_BEER);

        return Math.Min(max, remainingAlu);
    }

    /// <summary>
    ///     Computes the maximal achievable ALU given the maximum number of beers purchasable.
    /// </summary>
    public double MaxObtainableALU()
    {
        return MaxObtainableALU(MaxBuyableBeer());
    }

    /// <summary>
    ///     Determines whether the account can buy at least one more beer at this time.
    /// </summary>
    public bool CanBuyOneBeer()
    {
        var buyable = MaxBuyableBeer();

        return buyable > 0;
    }

    /// <summary>
    ///     Returns a formatted string showing current ALU versus potential max ALU.
    /// </summary>
    public string AluSummary()
    {
        // The shown maximum grows by ALU_PER_BEER for each beer used today, e.g. 2 beers -> 140.
        var max = MAX_ALU + (Account.UsedBeer * ALU_PER_BEER);
        var current = Account.ALU.Pretty();
        var maximum = max.Pretty();

        return $"{current} / {maximum}";
    }

    /// <summary>
    ///     Computes the length (in minutes) of the shortest available expedition,
    ///     or <see cref="double.PositiveInfinity" /> if no expeditions are available.
    /// </summary>
    public double ShortestExpeditionMinutes()
        => Expeditions.Available.MinBy(a => a.AluSec)?.AluSec / 60.0 ?? double.PositiveInfinity;

    /// <summary>
    ///     Computes the length (in minutes) of the shortest available quest.
    /// </summary>
    public double ShortestQuestMinutes()
        => Quests.MinBy(qu => qu?.AluSec ?? long.MaxValue)?.AluSec / 60.0 ?? double.PositiveInfinity;

    /// <summary>
    ///     Determines whether the account can start a new adventure now,
    ///     based on preferred adventure type (quest or expedition) and ALU availability.
    /// </summary>
    public bool CanStartNewAdventure()
    {
        var buyable = MaxBuyableBeer();

        return CanStartNewAdventure(buyable);
    }

    /// <summary>
    ///     Indicates whether the account is “done for today”, meaning no further adventures should be started.
    /// </summary>
    public bool DoneForToday()
    {
        var buyable = MaxBuyableBeer();

        // Done only when no beer can be bought and the current ALU alone cannot cover the shortest
        // preferred adventure.
        return buyable <= 0 && !CanStartNewAdventure(buyable);
    }

    /// <summary>
    ///     Determines whether the account can change its preferred adventure type
    ///     (quest vs. expedition trip) given current state.
    /// </summary>
    public bool CanChangePreferredAdventure()
    {
        if (Account.Level == 1)
            return false; // New Accounts do not have mounts, only expeditions available initially

        if (Account.UsedBeer > 0) // already used beer for the day
            return false;

        // Requires a practically full bar; the threshold sits just under MAX_ALU so a full bar
        // that rounds below 100 still counts.
        return Account.ALU >= 99.99;
    }

    /// <summary>
    ///     Indicates whether the account has finished its current adventures (either quest or expedition)
    ///     and is “done for today.”
    /// </summary>
    public bool HasFinishedAdventures()
        => Account.CurrentAction is ActionType.Tavern or ActionType.Idle &&
           DoneForToday();

    /// <summary>
    ///     Internal helper to compute max obtainable ALU given a number of buyable beers.
    /// </summary>
    /// <param name="buyable">Number of buyable beers (after capping logic).</param>
    private double MaxObtainableALU(int buyable)
    {
        // A negative buyable count lowers the result below the current ALU.
        return Account.ALU + (buyable * ALU_PER_BEER);
    }

    /// <summary>
    ///     Internal helper to check whether a new adventure can start, given a precomputed buyable beer count.
    /// </summary>
    /// <param name="buyable">Number of beers the account could buy now (after capping logic).</param>
    private bool CanStartNewAdventure(int buyable)
    {
        // Without a preferred adventure the duration is infinite, so no adventure can start.
        var minDuration = PreferredAdventure switch
                          {
                              AdventureType.Quest => ShortestQuestMinutes(),
                              AdventureType.Expedition => ShortestExpeditionMinutes(),
                              _ => double.PositiveInfinity
                          };

        // Minutes are compared directly with ALU, so one ALU point counts as one minute of
        // adventure, e.g. 40 ALU covers a 40-minute quest.
        return minDuration <= MaxObtainableALU(buyable);
    }
}
