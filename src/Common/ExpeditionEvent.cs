/*
 * Parses the expedition event's server response strings into account state and works out which
 * stage the current expedition is in. Each update method splits its input with SFTools.MakeList
 * and checks the field count. When the shape is off it logs to Account.Log, then writes either the
 * event times and offers or a lazily created Expedition held in _Active. updateCrossRoad replaces
 * the encounter list that updateState later scans for bounty bonuses, so a bonus lands only on
 * encounters that are present when updateState runs. Expedition.CurrentStage turns the parsed
 * fields into an ExpeditionStage subclass, and the extension methods map ExpeditionThing values to
 * display text, bounties and predecessor things.
 */
using TorleLix.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class ExpeditionsEvent : BaseClass
{
    /// <summary>
    /// Available starts as an empty list, so it can be enumerated before the first updateAvailable
    /// call.
    /// </summary>
    public ExpeditionsEvent(Account a) : base("Expeditions")
    {
        this.Available = [];

        Account = a;
    }

    /// <summary>
    /// Start and End stay null until updateTimes receives at least two fields; while either is
    /// null, IsEventOngoing returns false.
    /// </summary>
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public List<AvailableExpedition> Available { get; set; }

    /// <summary>
    /// Backing store for the running expedition. In this class it is only ever assigned by the lazy
    /// ?? creation in updateHalfTime, updateMonster, updateState and updateCrossRoad, and it is
    /// never reset to null.
    /// </summary>
    internal Expedition? _Active { get; set; }
    /// <summary>
    /// Hides _Active unless the account's current action is Expedition, so stale expedition data
    /// stays out of view while the account does something else.
    /// </summary>
    public Expedition? Active => Account.CurrentAction == ActionType.Expedition ? _Active : null;

    private Account Account { get; }

    /// <summary>
    /// Both bounds are strict and compared against DateTime.Now, so the event counts as ongoing
    /// only strictly between the two times converted through GetLocalTime.
    /// </summary>
    public bool IsEventOngoing() => Start.HasValue && End.HasValue && Start < DateTime.Now && End > DateTime.Now;

    /// <summary>
    /// Reads the first two fields as start and end through Account.Server.GetLocalTime and ignores
    /// any further fields. With fewer than two fields it logs an error and leaves the old times in
    /// place.
    /// </summary>
    public void updateTimes(string expeditionevent)
    {
        var split = SFTools.MakeList(expeditionevent);
        if (split.Count >= 2)
        {
            Account.Tavern.Expeditions.Start = Account.Server.GetLocalTime(Convert.ToInt32(split[0]));
            Account.Tavern.Expeditions.End = Account.Server.GetLocalTime(Convert.ToInt32(split[1]));
        }
        else
        {
            Account.Log.writeLog($"Bad expedition event times: {expeditionevent}. Size: {split.Count}", LogWeight.Error, LogSource.Tavern);
        }
    }

    /// <summary>
    /// Rebuilds the list of offered expeditions from groups of eight fields. Input with fewer than
    /// two fields changes nothing and logs nothing, so the previous Available list stays.
    /// </summary>
    public void updateAvailable(string expeditions)
    {
        var splitexpeditions = SFTools.MakeList(expeditions);
        if (splitexpeditions.Count >= 2)
        {
            // A field count that is not a multiple of eight is only a warning: the loop below
            // still parses every complete group. For example, 10 fields give one expedition, and
            // the trailing 2 fields are skipped with an invalid-entry warning.
            if (splitexpeditions.Count % 8 != 0)
            {
                Account.Log.writeLog($"Available expeditions have weird size: {expeditions}. Size: {splitexpeditions.Count}", LogWeight.Warn, LogSource.Tavern);
            }

            var availableExpeditions = new List<AvailableExpedition>();

            for (var availableListPosition = 0; availableListPosition < splitexpeditions.Count; availableListPosition += 8)
            {
                var availableList = splitexpeditions.Skip(availableListPosition).Take(8).ToList();

                // Only the last group can be shorter than eight, because every earlier group
                // starts a full eight fields before the end.
                if (availableList.Count < 8)
                {
                    Account.Log.writeLog($"Invalid available expedition: {string.Join("/", availableList)}", LogWeight.Warn, LogSource.Tavern);
                    continue;
                }

                // Convert.ToInt32 and ToString normalise the field to a plain number string, and
                // Enum.TryParse accepts any numeric string even when no member has that value. The
                // target therefore holds the raw number, and the IsDefined check only logs a
                // warning; the entry is still added.
                _ = Enum.TryParse(Convert.ToInt32(availableList[0]).ToString(), out ExpeditionThing target);
                if (!Enum.IsDefined(typeof(ExpeditionThing), Convert.ToInt32(availableList[0])))
                {
                    Account.Log.writeLog("Invalid expedition thing: " + availableList[0], LogWeight.Warn, LogSource.Tavern);
                }

                _ = Enum.TryParse(Convert.ToInt32(availableList[4]).ToString(), out QuestLocation location1);
                if (!Enum.IsDefined(typeof(QuestLocation), Convert.ToInt32(availableList[4])))
                {
                    Account.Log.writeLog("Invalid expedition location 1: " + availableList[4], LogWeight.Warn, LogSource.Tavern);
                }

                _ = Enum.TryParse(Convert.ToInt32(availableList[5]).ToString(), out QuestLocation location2);
                if (!Enum.IsDefined(typeof(QuestLocation), Convert.ToInt32(availableList[5])))
                {
                    Account.Log.writeLog("Invalid expedition location 2: " + availableList[5], LogWeight.Warn, LogSource.Tavern);
                }

                // Field 0 is the target, fields 4 and 5 are the two locations, field 6 fills
                // AluSec, and field 7 is cast to ExpeditionSpecial without a defined-value check.
                // Non-numeric fields make Convert.ToInt32 throw, and nothing here catches that.
                availableExpeditions.Add(new AvailableExpedition { Target = target, Location1 = location1, Location2 = location2, AluSec = Convert.ToInt32(availableList[6]), Special = (ExpeditionSpecial)Convert.ToInt32(availableList[7]) });
            }

            // The list is replaced as a whole rather than merged, so offers that are absent from
            // the new response disappear.
            Available = availableExpeditions;
        }
    }

    /// <summary>
    /// Field 0 feeds HalftimeForBossId, and the remaining fields are read as pairs that become
    /// Reward objects for the current floor. Empty input logs an error and leaves _Active
    /// untouched.
    /// </summary>
    public void updateHalfTime(string expeditionhalftime)
    {
        var split = SFTools.MakeList(expeditionhalftime);
        if (split.Count > 0)
        {
            var exp = _Active ?? (_Active = new Expedition());
            // The value is stored negated, so a field of 5 becomes -5.
            exp.HalftimeForBossId = -Convert.ToInt64(split[0]);

            var rewards = new List<Reward>();
            // Each pair is taken as fields (i-1, i) for i = 2, 4, and so on. For six fields,
            // "5/1/100/2/200/9" yields rewards (1,100) and (2,200), and the unpaired last field is
            // dropped.
            for (int i = 2; i < split.Count; i += 2)
            {
                rewards.Add(new Reward(Convert.ToInt64(split[i - 1]), Convert.ToInt64(split[i])));
            }
            exp.Rewards = rewards;
        }
        else
        {
            Account.Log.writeLog($"Empty expeditionhalftime response: {expeditionhalftime}. Size: {split.Count}", LogWeight.Error, LogSource.Tavern);
        }
    }

    /// <summary>
    /// Needs at least two fields: field 0 is the boss id and field 1 is the boss item count.
    /// </summary>
    public void updateMonster(string expeditionmonster)
    {
        var split = SFTools.MakeList(expeditionmonster);
        if (split.Count >= 2)
        {
            var exp = _Active ?? (_Active = new Expedition());
            // An empty second field would make Convert.ToInt32 throw, so it falls back to 3 items
            // instead.
            exp.Boss = new ExpeditionBoss { Id = Convert.ToInt64(split[0]), Items = (split[1] != "" ? Convert.ToInt32(split[1]) : 3) };
        }
        else
        {
            Account.Log.writeLog($"Short expeditionmonster response: {expeditionmonster}. Size: {split.Count}", LogWeight.Error, LogSource.Tavern);
        }
    }

    /// <summary>
    /// Copies the expedition's progress fields into _Active, keeps the account busy while the
    /// expedition waits, and applies bounty bonuses to encounters. It is the only update method
    /// here that raises a property-changed notification.
    /// </summary>
    public void updateState(string expeditionstate)
    {
        var split = SFTools.MakeList(expeditionstate);
        // Index 16 is the highest one read, so anything under 17 fields is rejected with an error
        // and _Active is not created.
        if (split.Count >= 17)
        {
            var active = _Active ?? (_Active = new Expedition());
            active.CurrentFloor = Convert.ToInt32(split[0]);
            // FloorStage is the value that Expedition.CurrentStage switches on (1 to 4).
            active.FloorStage = Convert.ToInt32(split[2]);

            // An undefined target value only logs a warning, and TargetThing keeps its previous
            // value.
            var possibleTarget = Convert.ToInt32(split[3]);
            if (Enum.IsDefined(typeof(ExpeditionThing), possibleTarget))
            {
                active.TargetThing = (ExpeditionThing)possibleTarget;
            }
            else
            {
                Account.Log.writeLog("Invalid expedition target: " + split[3], LogWeight.Warn, LogSource.Tavern);
            }

            // Field 7 is the progress towards the target and field 8 is the amount needed. Fields
            // 13, 15 and 16 are heroism, busy start and busy end.
            active.TargetCurrent = Convert.ToInt32(split[7]);
            active.TargetAmount = Convert.ToInt32(split[8]);

            active.Heroism = Convert.ToInt32(split[13]);
            active.BusyStart = Account.Server.GetLocalTime(Convert.ToInt32(split[15]));
            active.BusyUntil = Account.Server.GetLocalTime(Convert.ToInt32(split[16]));

            // Fields 9 to 12 are the four held items. Undefined values become
            // ExpeditionThing.Unknown with a warning, so the list always has four entries.
            active.Items = [.. split.Skip(9).Take(4).Select(item => Convert.ToInt32(item)).Select(item =>
            {
                if (Enum.IsDefined(typeof(ExpeditionThing), item))
                {
                    return (ExpeditionThing)item;
                }
                else
                {
                    Account.Log.writeLog($"Invalid expedition item: {item}", LogWeight.Warn, LogSource.Tavern);
                    return ExpeditionThing.Unknown;
                }
            })];

            // Keep the account busy at least until the expedition wait ends.
            if (active.BusyUntil.HasValue)
            {
                var until = active.BusyUntil.Value;
                active.BusyUntil = until;
                // Only ever moves Account.BusyUntil later; an expedition wait that ends earlier
                // than the existing value never shortens it.
                if (until > Account.BusyUntil)
                {
                    Account.BusyUntil = until;
                }
            }

            // Add +10 heroism to each encounter whose matching bounty item is held.
            foreach (var encounter in active.Encounters)
            {
                // This loop reads Items, so Items must be filled earlier in this method.
                // Encounters come from the last updateCrossRoad call; each gets the bonus once.
                var possibleBounty = encounter.Type.RequiredBounty();
                // Any match in Items counts, so two matching items still give a single +10. Items
                // is null-checked because the property is nullable, even though the lines above
                // always assign it.
                if (!encounter.BountyApplied && possibleBounty.HasValue && active.Items != null && active.Items.Any(a => a == possibleBounty.Value))
                {
                    encounter.Heroism += 10;
                    encounter.BountyApplied = true;
                }
            }

            // Notifies on Tavern rather than on this object, so UI bound to the tavern refreshes
            // after each state update.
            Account.NotifyPropertyChanged(nameof(Account.Tavern));
        }
        else
        {
            Account.Log.writeLog($"Short expedition state: {expeditionstate}. Size: {split.Count}", LogWeight.Error, LogSource.Tavern);
        }
    }

    /// <summary>
    /// Rebuilds the current floor's encounters from (type, heroism) pairs. New encounter objects
    /// start with BountyApplied false, so the bounty bonus needs a later updateState call to be
    /// applied.
    /// </summary>
    public void updateCrossRoad(string expeditioncrossroad)
    {
        var splitCrossRoads = SFTools.MakeList(expeditioncrossroad);

        // An odd field count only warns; the full pairs before the last field are still parsed.
        if (splitCrossRoads.Count % 2 != 0)
        {
            Account.Log.writeLog("weird encounters: " + expeditioncrossroad, LogWeight.Warn, LogSource.Tavern);
        }

        var exp = _Active ?? (_Active = new Expedition());
        var encounters = new List<ExpeditionEncounter>();

        // With 5 fields, positions 0 and 2 give two encounters, and position 4 takes a single
        // field, which is logged as short and skipped.
        for (int encounterPosition = 0; encounterPosition < splitCrossRoads.Count; encounterPosition += 2)
        {
            var encounter = splitCrossRoads.Skip(encounterPosition).Take(2).ToList();
            if (encounter.Count != 2)
            {
                Account.Log.writeLog("Short encounters: " + expeditioncrossroad, LogWeight.Warn, LogSource.Tavern);
                continue;
            }

            // Non-numeric fields make Convert.ToInt32 throw. Numeric values outside the enum are
            // kept as Unknown so the encounter still appears.
            var rawType = Convert.ToInt32(encounter[0]);
            ExpeditionThing type;
            if (!Enum.IsDefined(typeof(ExpeditionThing), rawType))
            {
                Account.Log.writeLog($"Invalid encounter on crossroad: {rawType}", LogWeight.Warn, LogSource.Tavern);
                type = ExpeditionThing.Unknown;
            }
            else
            {
                type = (ExpeditionThing)rawType;
            }

            encounters.Add(new ExpeditionEncounter
            {
                Type = type,
                Heroism = Convert.ToInt32(encounter[1])
            });
        }

        // Replaces the previous list even when the input is empty, which leaves the floor with no
        // encounters.
        exp.Encounters = encounters;
    }
}

/// <summary>
/// Mutable snapshot of one running expedition, filled in piece by piece by the ExpeditionsEvent
/// update methods.
/// </summary>
public sealed class Expedition
{
    public ExpeditionThing TargetThing { get; set; }
    public int TargetCurrent { get; set; }
    public int TargetAmount { get; set; }

    public int CurrentFloor { get; set; }
    public int Heroism { get; set; }
    /// <summary>
    /// Stage code from updateState; CurrentStage maps 1 to 4 to concrete stages and anything else
    /// to Unknown.
    /// </summary>
    public long FloorStage { get; set; }
    public long HalftimeForBossId { get; set; }

    public ExpeditionBoss? Boss { get; set; }

    public DateTime? BusyUntil { get; set; }
    public DateTime? BusyStart { get; set; }

    /// <summary>
    /// Nullable but initialised to an empty list, and updateState always replaces it with four
    /// entries.
    /// </summary>
    public List<ExpeditionThing>? Items { get; set; } = [];

    // Rewards on the current floor
    public List<Reward> Rewards { get; set; } = [];

    // Available encounters on the current floor
    public List<ExpeditionEncounter> Encounters { get; set; } = [];

    /// <summary>
    /// Returns a new stage object on each call, and the encounter and reward stages hold the same
    /// list instances as this expedition. Stage 4 depends on DateTime.Now, so the result can change
    /// between calls with no new data arriving.
    /// </summary>
    public ExpeditionStage CurrentStage()
    {
        // Example for stage 4: with BusyUntil an hour ahead the result is Waiting. Once that time
        // has passed, floor 10 gives Finished and any other floor goes back to the Encounter
        // stage. Stage 2 without a parsed Boss gives Unknown.
        return FloorStage switch
        {
            1 => new ExpeditionEncounterStage(Encounters),
            2 => Boss != null ? new ExpeditionBossStage(Boss) : new ExpeditionUnknownStage(),
            3 => new ExpeditionRewardStage(Rewards),
            4 => BusyUntil.HasValue && BusyUntil.Value > DateTime.Now ? new ExpeditionWaitingStage(BusyUntil.Value)
               : CurrentFloor == 10 ? new ExpeditionFinishedStage() : new ExpeditionEncounterStage(Encounters),
            _ => new ExpeditionUnknownStage()
        };
    }

    /// <summary>
    /// Evaluates CurrentStage, so it turns true only after any waiting time at stage 4 on floor 10
    /// has run out.
    /// </summary>
    public bool IsFinished() => CurrentStage() is ExpeditionFinishedStage;
}

/// <summary>
/// Base type that callers can pattern-match on to find what the expedition currently needs.
/// </summary>
public abstract class ExpeditionStage
{
}
public sealed class ExpeditionRewardStage : ExpeditionStage
{
    public ExpeditionRewardStage(List<Reward> rewards)
    {
        Rewards = rewards;
    }

    public List<Reward> Rewards { get; }
}

public sealed class ExpeditionBossStage : ExpeditionStage
{
    public ExpeditionBossStage(ExpeditionBoss boss)
    {
        Boss = boss;
    }

    public ExpeditionBoss Boss { get; }
}

/// <summary>
/// Holds the expedition's own encounter list, not a copy, so later changes to that list object show
/// through this stage.
/// </summary>
public sealed class ExpeditionEncounterStage : ExpeditionStage
{
    public ExpeditionEncounterStage(List<ExpeditionEncounter> encounters)
    {
        Encounters = encounters;
    }

    public List<ExpeditionEncounter> Encounters { get; }
}

/// <summary>
/// Produced only when BusyUntil is later than DateTime.Now at the moment CurrentStage runs.
/// </summary>
public sealed class ExpeditionWaitingStage : ExpeditionStage
{
    public ExpeditionWaitingStage(DateTime busyUntil)
    {
        BusyUntil = busyUntil;
    }

    public DateTime BusyUntil { get; }
}

public sealed class ExpeditionFinishedStage : ExpeditionStage
{
}

/// <summary>
/// Fallback for a stage code outside 1 to 4 and for stage 2 when no boss has been parsed.
/// </summary>
public sealed class ExpeditionUnknownStage : ExpeditionStage
{
}

public sealed class ExpeditionBoss
{
    public long Id { get; set; }
    public int Items { get; set; }
}

public sealed class ExpeditionEncounter
{
    public ExpeditionThing Type { get; set; }
    public int Heroism { get; set; }
    /// <summary>
    /// Set by updateState once the +10 bounty bonus has been added, so repeated state updates do
    /// not stack the bonus.
    /// </summary>
    public bool BountyApplied { get; set; }
}

/// <summary>
/// Wraps a thing to give quest-level display text. Things without a dedicated quest resource fall
/// back to ToLocalizedString.
/// </summary>
public readonly struct ExpeditionLocalized(ExpeditionThing thing)
{
    public readonly ExpeditionThing ExpeditionThing = thing;

    public override string ToString()
    {
        return this.ExpeditionThing switch
        {
            ExpeditionThing.Dragon => Resources.DragonTaming,
            ExpeditionThing.BurntCampfire => Resources.ExtinguishedFire,
            ExpeditionThing.Unicorn => Resources.UnicornWhisperer,
            ExpeditionThing.Cake => Resources.HotCarnalCraving,
            ExpeditionThing.WinnersPodium => Resources.PodiumClimber,
            ExpeditionThing.RevealingCouple => Resources.RevealingLady,
            ExpeditionThing.Balloons => Resources.BewitchedStew,
            ExpeditionThing.RoyalFrog => Resources.ToxicFountainCure,
            ExpeditionThing.Klaus => Resources.BuildAFriend,
            ExpeditionThing.ToiletPaper => Resources.SanitaryEmergency,
            ExpeditionThing.BrokenSword => Resources.TheSwordTrial,
            _ => ExpeditionThing.ToLocalizedString(),
        };
    }
}

public static class ExpeditionThingExtensions
{
    /// <summary>
    /// Maps each listed thing to its resource string. Bounty values get the Bounty resource
    /// followed by ": " and the target's name. Values not listed, such as MermanBounty or
    /// FishingRod, fall back to the enum member name.
    /// </summary>
    public static string ToLocalizedString(this ExpeditionThing thing)
    {
        return thing switch
        {
            ExpeditionThing.Unknown => Resources.Unknown,
            ExpeditionThing.Dummy1 => Resources.Dummy_1_0,
            ExpeditionThing.Dummy2 => Resources.Dummy_2_0,
            ExpeditionThing.Dummy3 => Resources.Dummy_3_0,
            ExpeditionThing.ToiletPaper => Resources.Toilet_Paper,
            ExpeditionThing.Bait => Resources.Bait,
            ExpeditionThing.Dragon => Resources.Dragon,
            ExpeditionThing.CampFire => Resources.Campfire,
            ExpeditionThing.Phoenix => Resources.Phoenix,
            ExpeditionThing.BurntCampfire => Resources.Burnt_out_campfire,
            ExpeditionThing.UnicornHorn => Resources.Horn,
            ExpeditionThing.Donkey => Resources.Donkey,
            ExpeditionThing.Rainbow => Resources.Rainbow,
            ExpeditionThing.Unicorn => Resources.Unicorn,
            ExpeditionThing.CupCake => Resources.Chicken_Drumstick,
            ExpeditionThing.Cake => Resources.Suckling_Pig,
            ExpeditionThing.SmallHurdle => Resources.Small_Hurdle,
            ExpeditionThing.BigHurdle => Resources.Big_Hurdle,
            ExpeditionThing.WinnersPodium => Resources.Winner_s_Podium,
            ExpeditionThing.Socks => Resources.Socks,
            ExpeditionThing.ClothPile => Resources.Cloth_Pile,
            ExpeditionThing.RevealingCouple => Resources.Couple,
            ExpeditionThing.SwordInStone => Resources.Sword_in_Stone,
            ExpeditionThing.BentSword => Resources.Bent_Sword,
            ExpeditionThing.BrokenSword => Resources.Broken_Sword,
            ExpeditionThing.Well => Resources.Cauldron,
            ExpeditionThing.Girl => Resources.Witch,
            ExpeditionThing.Balloons => Resources.Witches_Brew,
            ExpeditionThing.Prince => Resources.Fairy_Fountain,
            ExpeditionThing.RoyalFrog => Resources.Polluted_Fairy_Fountain,
            ExpeditionThing.Hand => Resources.KlausHand,
            ExpeditionThing.Feet => Resources.Feet,
            ExpeditionThing.Body => Resources.Body,
            ExpeditionThing.Klaus => Resources.Klaus,
            ExpeditionThing.Key => Resources.Key,
            ExpeditionThing.Suitcase => Resources.Treasure_Chest,
            ExpeditionThing.DummyBounty => Resources.Bounty + ": " + Resources.Dummy_1_0,
            ExpeditionThing.ToiletPaperBounty => Resources.Bounty + ": " + Resources.Toilet_Paper,
            ExpeditionThing.DragonBounty => Resources.Bounty + ": " + Resources.Dragon,
            ExpeditionThing.BurntCampfireBounty => Resources.Bounty + ": " + Resources.Burnt_out_campfire,
            ExpeditionThing.UnicornBounty => Resources.Bounty + ": " + Resources.Unicorn,
            ExpeditionThing.WinnerPodiumBounty => Resources.Bounty + ": " + Resources.Winner_s_Podium,
            ExpeditionThing.RevealingCoupleBounty => Resources.Bounty + ": " + Resources.Couple,
            ExpeditionThing.BrokenSwordBounty => Resources.Bounty + ": " + Resources.Broken_Sword,
            ExpeditionThing.BaloonBounty => Resources.Bounty + ": " + Resources.Witches_Brew,
            ExpeditionThing.FrogBounty => Resources.Bounty + ": " + Resources.Polluted_Fairy_Fountain,
            ExpeditionThing.KlausBounty => Resources.Bounty + ": " + Resources.Klaus,
            _ => thing.ToString(),
        };
    }

    /// <summary>
    /// Gives the bounty item that earns the +10 heroism bonus in updateState for an encounter of
    /// this type, or null when there is none. All three dummies share DummyBounty.
    /// </summary>
    public static ExpeditionThing? RequiredBounty(this ExpeditionThing thing)
    {
        return thing switch
        {
            ExpeditionThing.Dummy1 or ExpeditionThing.Dummy2 or ExpeditionThing.Dummy3 => ExpeditionThing.DummyBounty,
            ExpeditionThing.ToiletPaper => ExpeditionThing.ToiletPaperBounty,
            ExpeditionThing.Dragon => ExpeditionThing.DragonBounty,
            ExpeditionThing.BurntCampfire => ExpeditionThing.BurntCampfireBounty,
            ExpeditionThing.Unicorn => ExpeditionThing.UnicornBounty,
            ExpeditionThing.WinnersPodium => ExpeditionThing.WinnerPodiumBounty,
            ExpeditionThing.RevealingCouple => ExpeditionThing.RevealingCoupleBounty,
            ExpeditionThing.BrokenSword => ExpeditionThing.BrokenSwordBounty,
            ExpeditionThing.Balloons => ExpeditionThing.BaloonBounty,
            ExpeditionThing.RoyalFrog => ExpeditionThing.FrogBounty,
            ExpeditionThing.Klaus => ExpeditionThing.KlausBounty,
            ExpeditionThing.Merman => ExpeditionThing.MermanBounty,
            ExpeditionThing.RidingStan => ExpeditionThing.StanBounty,
            ExpeditionThing.Barkeeper => ExpeditionThing.BarkeeperBounty,
            ExpeditionThing.LoveBirds => ExpeditionThing.LoveBirdBounty,
            ExpeditionThing.BeachTourist3 => ExpeditionThing.BeachTouristBounty,
            ExpeditionThing.Leafbold3 => ExpeditionThing.LeafboldBounty,
            ExpeditionThing.SnowShakes3 => ExpeditionThing.SnowShakesBounty,
            _ => null,
        };
    }

    /// <summary>
    /// Inverse of RequiredBounty: for each bounty listed there, it returns exactly the things that
    /// map to it, and an empty array otherwise. When an entry is added to one of these two
    /// switches, the other needs the matching entry.
    /// </summary>
    public static ExpeditionThing[] IsBountyFor(this ExpeditionThing bounty)
    {
        return bounty switch
        {
            ExpeditionThing.DummyBounty => [ExpeditionThing.Dummy1, ExpeditionThing.Dummy2, ExpeditionThing.Dummy3],
            ExpeditionThing.ToiletPaperBounty => [ExpeditionThing.ToiletPaper],
            ExpeditionThing.DragonBounty => [ExpeditionThing.Dragon],
            ExpeditionThing.BurntCampfireBounty => [ExpeditionThing.BurntCampfire],
            ExpeditionThing.UnicornBounty => [ExpeditionThing.Unicorn],
            ExpeditionThing.WinnerPodiumBounty => [ExpeditionThing.WinnersPodium],
            ExpeditionThing.RevealingCoupleBounty => [ExpeditionThing.RevealingCouple],
            ExpeditionThing.BrokenSwordBounty => [ExpeditionThing.BrokenSword],
            ExpeditionThing.BaloonBounty => [ExpeditionThing.Balloons],
            ExpeditionThing.FrogBounty => [ExpeditionThing.RoyalFrog],
            ExpeditionThing.KlausBounty => [ExpeditionThing.Klaus],
            ExpeditionThing.MermanBounty => [ExpeditionThing.Merman],
            ExpeditionThing.StanBounty => [ExpeditionThing.RidingStan],
            ExpeditionThing.BarkeeperBounty => [ExpeditionThing.Barkeeper],
            ExpeditionThing.LoveBirdBounty => [ExpeditionThing.LoveBirds],
            ExpeditionThing.BeachTouristBounty => [ExpeditionThing.BeachTourist3],
            ExpeditionThing.LeafboldBounty => [ExpeditionThing.Leafbold3],
            ExpeditionThing.SnowShakesBounty => [ExpeditionThing.SnowShakes3],
            _ => [],
        };
    }

    /// <summary>
    /// Lists the things recorded as predecessors of a target. For example, Unicorn gives horn,
    /// donkey and rainbow, and each entry ending in 3 gives its 1 and 2 counterparts. Every other
    /// value gives an empty array.
    /// </summary>
    public static ExpeditionThing[] TargetPredecessors(this ExpeditionThing us)
    {
        return us switch
        {
            ExpeditionThing.Dragon => [ExpeditionThing.Bait],
            ExpeditionThing.Suitcase => [ExpeditionThing.Key],
            ExpeditionThing.Cake => [ExpeditionThing.CupCake],
            ExpeditionThing.BurntCampfire => [ExpeditionThing.CampFire, ExpeditionThing.Phoenix],
            ExpeditionThing.Unicorn => [ExpeditionThing.UnicornHorn, ExpeditionThing.Donkey, ExpeditionThing.Rainbow],
            ExpeditionThing.WinnersPodium => [ExpeditionThing.SmallHurdle, ExpeditionThing.BigHurdle],
            ExpeditionThing.RevealingCouple => [ExpeditionThing.Socks, ExpeditionThing.ClothPile],
            ExpeditionThing.BrokenSword => [ExpeditionThing.SwordInStone, ExpeditionThing.BentSword],
            ExpeditionThing.Balloons => [ExpeditionThing.Well, ExpeditionThing.Girl],
            ExpeditionThing.RoyalFrog => [ExpeditionThing.Prince],
            ExpeditionThing.Klaus => [ExpeditionThing.Hand, ExpeditionThing.Feet, ExpeditionThing.Body],
            ExpeditionThing.Merman => [ExpeditionThing.FishingRod, ExpeditionThing.FishingBait],
            ExpeditionThing.Barkeeper => [ExpeditionThing.WineBarrels, ExpeditionThing.BigWineBarrel],
            ExpeditionThing.RidingStan => [ExpeditionThing.Chicken, ExpeditionThing.Tiger],
            ExpeditionThing.LoveBirds => [ExpeditionThing.Cupid, ExpeditionThing.LovestruckShakes],
            ExpeditionThing.BeachTourist3 => [ExpeditionThing.BeachTourist1, ExpeditionThing.BeachTourist2],
            ExpeditionThing.Leafbold3 => [ExpeditionThing.Leafbold1, ExpeditionThing.Leafbold2],
            ExpeditionThing.SnowShakes3 => [ExpeditionThing.SnowShakes1, ExpeditionThing.SnowShakes2],
            _ => [],
        };
    }
}
