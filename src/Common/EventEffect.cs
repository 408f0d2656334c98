/*
 * A flags enum, so several sub-events can run at once and one value carries them all; each member
 * is one bit of the mask.
 */
namespace TorleLix.Common;

/// <summary>The running sub-events as the server's bitmask (response key "events", item 1).</summary>
[Flags]
public enum EventEffect
{
    /// <summary>
    /// None (0) means no sub-event is running; test a single event with HasFlag or a bitwise and,
    /// since an equality test fails while others run too.
    /// </summary>
    None = 0,
    ExceptionalXpEvent = 1 << 0,
    GloriousGoldGalore = 1 << 1,
    TidyToiletTime = 1 << 2,
    AssemblyOfAwesomeAnimals = 1 << 3,
    FantasticFortressFestivity = 1 << 4,
    DaysOfDoomedWorld = 1 << 5,
    WitchesDance = 1 << 6,
    SandsOfTimeSpecial = 1 << 7,
    ForgeFrenzyFestival = 1 << 8,
    EpicShoppingSpreeExtravaganza = 1 << 9,
    EpicQuestExtravaganza = 1 << 10,
    EpicGoodLuckExtravaganza = 1 << 11,
    OneBeerTwoBeersFreeBeer = 1 << 12,
    PieceworkParty = 1 << 13,
    LuckyDay = 1 << 14,
    CrazyMushroomHarvest = 1 << 15,
    Sale = 1 << 16,
    Valentine = 1 << 17,
    BlackGemRush = 1 << 18,
    RumbleForRiches = 1 << 19,
    GloomSet = 1 << 20
}
