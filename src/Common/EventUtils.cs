/*
 * Converts raw event numbers from server responses into EventNamed and EventEffect values and
 * builds a short text summary of the active effects.
 */
using System;
using System.Linq;

namespace TorleLix.Common;

public static class EventUtils
{
    public static EventNamed ParseEventName(string eventNr)
    {
        // Non-numeric input gives None, while a number with no defined member gives Unknown, so
        // the two cases stay distinguishable.
        if (!int.TryParse(eventNr, out var eventInt))
        {
            return EventNamed.None;
        }
        var eventType = (EventNamed)eventInt;
        if (!Enum.IsDefined(eventType))
        {
            return EventNamed.Unknown;
        }
        return eventType;
    }

    public static EventEffect ParseSubEvents(string eventNr, Account acc)
    {
        if (!int.TryParse(eventNr, out var eventInt))
        {
            return EventEffect.None;
        }
        // ORing every defined flag builds a mask of known bits; ANDing keeps only those bits, so
        // unknown bits are dropped from the result but reported in the log.
        var all = Enum.GetValues<EventEffect>().Aggregate(EventEffect.None, (res, subevent) => res | subevent);
        var bits = (EventEffect)eventInt;
        var actual = all & bits;
        if (actual != bits)
        {
            acc.Log.Warn($"Unknown Sub-Events are active: {eventInt}", LogSource.RequestResponse);
        }
        return actual;
    }

    public static string Summary(this EventEffect effect)
    {
        // Distinct drops members that share a value, None is excluded, and each flag set in the
        // effect becomes its short tag, joined with commas in enum order; for example XP and gold
        // together give "XP,Gold".
        return Enum.GetValues<EventEffect>().Distinct().Where(a => a != EventEffect.None && effect.HasFlag(a)).Select(a => a switch
        {
            EventEffect.ExceptionalXpEvent => "XP",
            EventEffect.GloriousGoldGalore => "Gold",
            EventEffect.TidyToiletTime => "WC",
            EventEffect.AssemblyOfAwesomeAnimals => "Pets",
            EventEffect.FantasticFortressFestivity => "Fort",
            EventEffect.DaysOfDoomedWorld => "Souls",
            EventEffect.WitchesDance => "Witch",
            EventEffect.SandsOfTimeSpecial => "Sand",
            EventEffect.ForgeFrenzyFestival => "Forge",
            EventEffect.EpicShoppingSpreeExtravaganza => "EShop",
            EventEffect.EpicQuestExtravaganza => "EQuest",
            EventEffect.EpicGoodLuckExtravaganza => "ELuck",
            EventEffect.OneBeerTwoBeersFreeBeer => "Beer",
            EventEffect.PieceworkParty => "Skip",
            EventEffect.LuckyDay => "Lucky",
            EventEffect.CrazyMushroomHarvest => "Mush",
            EventEffect.Sale => "Sale",
            EventEffect.Valentine => "Val",
            EventEffect.BlackGemRush => "Gem",
            EventEffect.RumbleForRiches => "Rumble",
            EventEffect.GloomSet => "Gloom",
            EventEffect.None => ""
        }).Join(',');
    }
}
