/*
 * Turns the world boss parts of long arrays from the server into catapult, projectile and
 * shop-offer objects, and runs a timed routine that acts on an account's world boss event.
 * WorldBossTasker.DoWorldBoss sends commands through the account and rereads ans.WorldBoss.Event
 * after each one, so every decision uses the state the latest response left behind. Within one run
 * it joins or refreshes the event, collects chests and battle rewards, buys upgrades and a
 * projectile or a new catapult, and may retarget to a tower segment. CanBuyUpgrade and
 * ScoreSegment read the parsed catapult upgrades to gate purchases and rank segments, and
 * NextWorldBossCheck throttles the calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace TorleLix.Common;
/// <summary>
/// Holds a catapult's break time plus four upgrade slots; a slot stays null when the server sent an
/// all-zero group for it or none at all.
/// </summary>
public sealed class WorldBossCatapult
{
    public DateTime Breaks { get; set; }
    public WorldBossCatapultUpgrade?[] Upgrades { get; set; } = new WorldBossCatapultUpgrade[4];
    /// <summary>
    /// Reads data[0] as the break timestamp, converted to local time through the server, and
    /// returns null when it is missing or not positive. The rest is read as up to four groups of
    /// four values: type, segment restriction, amount and effect value.
    /// </summary>
    public static WorldBossCatapult? Parse(long[] data, Server server)
    {
        if (data.Length < 1 || data[0] <= 0)
            return null;
        var breaks = server.GetLocalTime(data[0], 0);
        var result = new WorldBossCatapult
        {
            Breaks = breaks
        };
        var offset = 1;
        for (var i = 0; i < 4; i++)
        {
            // Stops once a whole group no longer fits: with 9 values, groups start at 1 and 5, and
            // a third group would need index 12, which is past the end, so slots 2 and 3 stay
            // null.
            if (offset + 3 >= data.Length)
                break;
            var slice = data.Skip(offset).Take(4).ToArray();
            offset += 4;
            // An all-zero group still consumes its four values, so the groups after it keep their
            // slot index.
            if (slice.All(x => x == 0))
                continue;
            // Unknown type codes map to Unknown, unknown segment codes to no restriction, and the
            // amount is clamped into a byte, so 300 becomes 255 and -4 becomes 0.
            result.Upgrades[i] = new WorldBossCatapultUpgrade
            {
                Type = Enum.IsDefined(typeof(WorldBossCatapultUpgradeType), (int)slice[0])
                    ? (WorldBossCatapultUpgradeType)slice[0]
                    : WorldBossCatapultUpgradeType.Unknown,
                Restriction = Enum.IsDefined(typeof(WorldBossTowerSegment), (int)slice[1])
                    ? (WorldBossTowerSegment)slice[1]
                    : null,
                Amount = (byte)Math.Clamp(slice[2], 0, 255),
                EffectVal = slice[3],
            };
        }
        return result;
    }
}
public sealed class WorldBossCatapultUpgrade
{
    public WorldBossCatapultUpgradeType Type { get; set; }
    public byte Amount { get; set; }
    public WorldBossTowerSegment? Restriction { get; set; }
    public long EffectVal { get; set; }
}
public sealed class WorldBossProjectile
{
    public WorldBossProjectileType Type { get; set; }
    public uint Amount { get; set; }
    public uint ExtraDmg { get; set; }
    /// <summary>
    /// Returns null, meaning no projectile is loaded, when fewer than three values arrive or all of
    /// them are zero; negative amounts and extra damage are raised to 0 before the unsigned cast.
    /// </summary>
    public static WorldBossProjectile? Parse(long[] data)
    {
        if (data.Length < 3 || data.All(x => x == 0))
            return null;
        return new WorldBossProjectile
        {
            Type = Enum.IsDefined(typeof(WorldBossProjectileType), (int)data[0])
                ? (WorldBossProjectileType)data[0]
                : WorldBossProjectileType.Unknown,
            Amount = (uint)Math.Max(0, data[1]),
            ExtraDmg = (uint)Math.Max(0, data[2]),
        };
    }
}
public sealed class ProjectileOfferQuantified
{
    public uint Amount { get; set; }
    public uint Price { get; set; }
}
public sealed class ProjectileOffer
{
    public WorldBossProjectileType Type { get; set; }
    /// <summary>
    /// Default bundles are 20 for 100 and 50 for 250; Parse overwrites only the fields whose
    /// positions are present in the array.
    /// </summary>
    public Dictionary<ProjectileOfferQuantity, ProjectileOfferQuantified> BuyOptions { get; set; } = new()
    {
        [ProjectileOfferQuantity.Small] = new ProjectileOfferQuantified
        {
            Amount = 20,
            Price = 100,
        },
        [ProjectileOfferQuantity.Large] = new ProjectileOfferQuantified
        {
            Amount = 50,
            Price = 250,
        },
    };
    public long EffectVal { get; set; }
    /// <summary>
    /// Positions are type, small amount, large amount, effect value, small price and large price.
    /// For [2, 30, 80] the small bundle becomes 30 for 100 and the large one 80 for 250, with
    /// effect value 0.
    /// </summary>
    public static ProjectileOffer Parse(long[] data)
    {
        var result = new ProjectileOffer
        {
            Type = Enum.IsDefined(typeof(WorldBossProjectileType), (int)data[0])
                ? (WorldBossProjectileType)data[0]
                : WorldBossProjectileType.Unknown,
            EffectVal = data.Length > 3 ? data[3] : 0,
        };
        if (data.Length > 1)
            result.BuyOptions[ProjectileOfferQuantity.Small].Amount = (uint)Math.Max(0, data[1]);
        if (data.Length > 2)
            result.BuyOptions[ProjectileOfferQuantity.Large].Amount = (uint)Math.Max(0, data[2]);
        if (data.Length > 4)
            result.BuyOptions[ProjectileOfferQuantity.Small].Price = (uint)Math.Max(0, data[4]);
        if (data.Length > 5)
            result.BuyOptions[ProjectileOfferQuantity.Large].Price = (uint)Math.Max(0, data[5]);
        return result;
    }
}
public sealed class UpgradeOffer
{
    public WorldBossCatapultUpgradeType Type { get; set; }
    public WorldBossTowerSegment? Restriction { get; set; }
    public long EffectValue { get; set; }
    public ulong RawMainPrice { get; set; }
    public RewardType MainPriceType { get; set; }
    public ulong RawCatalystPrice { get; set; }
    public ulong RawMushroomPrice { get; set; }
    /// <summary>
    /// Positions are type, segment restriction, effect value, main price, the reward type of the
    /// main price, catalyst price and mushroom price; an unknown segment code means no restriction.
    /// </summary>
    public static UpgradeOffer Parse(long[] data)
    {
        // A missing price field falls back to -1, which the unsigned cast turns into the largest
        // ulong value in the default unchecked context; a negative price that is present becomes
        // 0.
        var result = new UpgradeOffer
        {
            Type = Enum.IsDefined(typeof(WorldBossCatapultUpgradeType), (int)data[0])
                ? (WorldBossCatapultUpgradeType)data[0]
                : WorldBossCatapultUpgradeType.Unknown,
            Restriction = Enum.IsDefined(typeof(WorldBossTowerSegment), (int)data[1])
                ? (WorldBossTowerSegment)data[1]
                : null,
            EffectValue = data.Length > 2 ? data[2] : 0,
            RawMainPrice = (ulong)(data.Length > 3 ? Math.Max(0, data[3]) : -1),
            MainPriceType = data.Length > 4 ? data[4].ParseReward() : RewardType.Unknown,
            RawCatalystPrice = (ulong)(data.Length > 5 ? Math.Max(0, data[5]) : -1),
            RawMushroomPrice = (ulong)(data.Length > 6 ? Math.Max(0, data[6]) : -1),
        };
        return result;
    }
}
/// <summary>
/// Runs the world boss routine for the account passed in, which it keeps in ans to read its state
/// and send its commands.
/// </summary>
public sealed class WorldBossTasker : Tasker
{
    private Account ans;

    public WorldBossTasker(Account acc) : base(acc, LogSource.WorldBoss) => ans = acc;

    /// <summary>
    /// Earliest time DoWorldBoss acts again; it starts at DateTime's default value, so the first
    /// call runs at once.
    /// </summary>
    public DateTime NextWorldBossCheck { get; private set; }
    /// <summary>
    /// Each early exit for a missing, not yet started or ended event, or for a failed command,
    /// reschedules 1 to 3 hours ahead. A complete run ends by scheduling the next check for
    /// whichever comes first: a random 10 to 59 minutes, the attack timer or the catapult break.
    /// Exits taken because the event state vanished after a command leave NextWorldBossCheck as it
    /// was.
    /// </summary>
    public void DoWorldBoss()
    {
        var now = DateTime.Now;
        if (now < this.NextWorldBossCheck)
            return;
        if (!this.Settings.WorldBossActive)
            return;
        var evt = this.ans.SpecialEvent;
        if (evt is not { Type: SpecialEventType.WorldBoss }
            || evt.Start is not { } start
            || evt.End is not { } end)
        {
            this.SetNextCheckRandom(now, 1, 3);
            return;
        }
        if (now < start || now > end)
        {
            this.SetNextCheckRandom(now, 1, 3);
            return;
        }
        // Captured before the enter command so that, afterwards, a null event can be told apart as
        // a failed first join or as state lost from an event already joined.
        var wasJoined = this.ans.WorldBoss.Event != null;
        var response = this.ans.Send(new WorldBossEnterCommand());
        if (response.IsError)
        {
            this.ans.Log.Error("World boss update error: " + response.ErrorString, LogSource.WorldBoss);
            this.SetNextCheckRandom(now, 1, 3);
            return;
        }
        var worldBoss = this.ans.WorldBoss.Event;
        if (worldBoss is null)
        {
            if (wasJoined)
                this.ans.Log.Warn("World boss event active but state missing.", LogSource.WorldBoss);
            else
                this.ans.Log.Warn("Failed to join world boss.", LogSource.WorldBoss);
            this.SetNextCheckRandom(now, 1, 3);
            return;
        }
        if (!wasJoined)
        {
            this.ans.Log.Info("Joined World Boss event.", LogSource.WorldBoss);
        }
        else if (worldBoss.AttackTimer is { } attackTimer and { } && attackTimer < now)
        {
            // An update is sent only when the event was already joined and its attack timer has
            // passed, so the steps that follow see the state after that timer.
            response = this.ans.Send(new WorldBossUpdateCommand());
            if (response.IsError)
            {
                this.ans.Log.Error("World boss update error: " + response.ErrorString, LogSource.WorldBoss);
                this.SetNextCheckRandom(now, 1, 3);
                return;
            }
            worldBoss = this.ans.WorldBoss.Event;
            if (worldBoss == null)
                return;
        }
        // Any nonzero count in the daily chest map triggers one collect command for all of the
        // chests.
        if (worldBoss.AvailableDailyChests.Values.Any(cnt => cnt != 0))
        {
            response = this.ans.Send(new WorldBossCollectDailyChestsCommand());
            if (response.IsError)
            {
                this.ans.Log.Error("World boss daily chests error: " + response.ErrorString, LogSource.WorldBoss);
                this.SetNextCheckRandom(now, 1, 3);
                return;
            }
            this.ans.Log.Info("Collected World Boss daily chests.", LogSource.WorldBoss);
            worldBoss = this.ans.WorldBoss.Event;
            if (worldBoss == null)
                return;
        }
        // Battle reward chests are collected only when the loot setting is on; otherwise they stay
        // for later runs.
        if (worldBoss.BattleRewardChests > 0 && this.Settings.WorldBossCollectLoot)
        {
            response = this.ans.Send(new WorldBossCollectBattleRewardsCommand());
            if (response.IsError)
            {
                this.ans.Log.Error("World boss battle rewards error: " + response.ErrorString, LogSource.WorldBoss);
                this.SetNextCheckRandom(now, 1, 3);
                return;
            }
            this.ans.Log.Info("Collected World Boss battle rewards.", LogSource.WorldBoss);
            worldBoss = this.ans.WorldBoss.Event;
            if (worldBoss == null)
                return;
        }
        // A catapult that has not yet broken allows upgrade and projectile purchases; a missing or
        // broken one leads to the catapult purchase branch instead.
        if (worldBoss.Catapult is { } catapult && catapult.Breaks > now)
        {
            var timeUntilBreak = catapult.Breaks - now;
            var maxRepairTime = TimeSpan.FromHours(10);
            // Fraction of the ten-hour span still left before the break, used to scale upgrade
            // prices: with 5 hours left it is 0.5, and with more than 10 hours left it is above 1.
            var repairPriceModifier = timeUntilBreak.TotalSeconds / maxRepairTime.TotalSeconds;
            // Ten catalysts are kept back: with 25 on hand 15 may be spent, and with 10 or fewer
            // none.
            var availableCatalysts = worldBoss.Catalysts > 10 ? worldBoss.Catalysts - 10 : 0;
            if (this.Settings.WorldBossBuyUpgrades)
            {
                var upgradePriority = this.Settings.WorldBossUpgradesPriority;
                // An unset or empty priority list falls back to Motor, Thread, AimingDevice, then
                // Bowl.
                if (upgradePriority is null or { Count: 0 })
                {
                    upgradePriority = [
                        new LocalizedEnum<WorldBossCatapultUpgradeType>(WorldBossCatapultUpgradeType.Motor),
                        new LocalizedEnum<WorldBossCatapultUpgradeType>(WorldBossCatapultUpgradeType.Thread),
                        new LocalizedEnum<WorldBossCatapultUpgradeType>(WorldBossCatapultUpgradeType.AimingDevice),
                        new LocalizedEnum<WorldBossCatapultUpgradeType>(WorldBossCatapultUpgradeType.Bowl),
                    ];
                }
                foreach (var typ0 in upgradePriority)
                {
                    WorldBossCatapultUpgradeType typ;
                    typ = typ0.GetEnum();
                    // Only the first offer of each type is considered, and its list index is what
                    // the buy command sends.
                    var offerIndex = worldBoss.UpgradeOffers.FindIndex(o => o.Type == typ);
                    if (offerIndex >= 0)
                    {
                        var offer = worldBoss.UpgradeOffers[offerIndex];
                        if (this.CanBuyUpgrade(offer, catapult, availableCatalysts, repairPriceModifier))
                        {
                            // Each type in the list can buy at most once per run; after a purchase
                            // the catalyst budget and the catapult are reread, and the method
                            // returns if the catapult is gone or broken.
                            response = this.ans.Send(new WorldBossBuyUpgradeCommand(offerIndex, false));
                            if (response.IsError)
                            {
                                this.ans.Log.Error("World boss upgrade buy error: " + response.ErrorString, LogSource.WorldBoss);
                                this.SetNextCheckRandom(now, 1, 3);
                                return;
                            }
                            this.ans.Log.Info($"Bought World Boss upgrade: {typ}.", LogSource.WorldBoss);
                            worldBoss = this.ans.WorldBoss.Event;
                            if (worldBoss is null)
                                return;
                            availableCatalysts = worldBoss.Catalysts > 10 ? worldBoss.Catalysts - 10 : 0;
                            if (worldBoss.Catapult is { Breaks: var newBreaks } && newBreaks > now)
                                catapult = worldBoss.Catapult;
                            else
                                return;
                        }
                    }
                }
            }
            // A projectile is bought only when none is loaded, and its budget is the catalyst
            // surplus left after any upgrade purchases.
            if (worldBoss.Projectile == null && this.Settings.WorldBossBuyProjectiles)
            {
                var projectilePriority = this.Settings.WorldBossProjectilePriority;
                if (projectilePriority is null or { Count: 0 })
                {
                    projectilePriority = [
                        new LocalizedEnum<WorldBossProjectileType>(WorldBossProjectileType.Impacting),
                        new LocalizedEnum<WorldBossProjectileType>(WorldBossProjectileType.Biting),
                        new LocalizedEnum<WorldBossProjectileType>(WorldBossProjectileType.Mangling),
                    ];
                }
                foreach (var typ0 in projectilePriority)
                {
                    WorldBossProjectileType typ;
                    typ = typ0.GetEnum();
                    var offerIndex = worldBoss.ProjectileOffers.FindIndex(o => o.Type == typ);
                    if (offerIndex >= 0)
                    {
                        var offer = worldBoss.ProjectileOffers[offerIndex];
                        var bought = false;
                        // Prefer the larger bundle first.
                        foreach (var quantity in new[] { ProjectileOfferQuantity.Large, ProjectileOfferQuantity.Small })
                        {
                            // A bundle qualifies when its price fits the catalyst surplus and its
                            // amount does not exceed the configured maximum; with a surplus of 120
                            // and the default prices, the 50-for-250 bundle fails and the
                            // 20-for-100 bundle is bought.
                            if (offer.BuyOptions.TryGetValue(quantity, out var option)
                                && option.Price <= availableCatalysts
                                && option.Amount <= this.Settings.WorldBossProjectilesMaxAmount)
                            {
                                response = this.ans.Send(new WorldBossProjectileBuyCommand(offerIndex, quantity));
                                if (response.IsError)
                                {
                                    this.ans.Log.Error("World boss projectile buy error: " + response.ErrorString, LogSource.WorldBoss);
                                    this.SetNextCheckRandom(now, 1, 3);
                                    return;
                                }
                                this.ans.Log.Info($"Bought World Boss projectile: {typ}.", LogSource.WorldBoss);
                                worldBoss = this.ans.WorldBoss.Event;
                                bought = true;
                                break;
                            }
                        }

                        // At most one projectile purchase happens per run: the first type in
                        // priority order that has an affordable bundle wins.
                        if (bought)
                            break;
                    }
                }
            }
        }
        else if (this.Settings.WorldBossBuyCatapult)
        {
            // Spends up to ten catalysts on a new catapult: with 7 on hand it spends 7, with 40 it
            // spends 10, and with 0 it skips the purchase.
            var catalystsToSpend = Math.Min(worldBoss.Catalysts, 10);
            if (catalystsToSpend > 0)
            {
                response = this.ans.Send(new WorldBossBuyCatapultCommand(catalystsToSpend));
                if (response.IsError)
                {
                    this.ans.Log.Error("World boss catapult buy error: " + response.ErrorString, LogSource.WorldBoss);
                    this.SetNextCheckRandom(now, 1, 3);
                    return;
                }
                this.ans.Log.Info($"Bought World Boss catapult for {catalystsToSpend} catalysts.", LogSource.WorldBoss);
                worldBoss = this.ans.WorldBoss.Event;
                if (worldBoss == null)
                    return;
            }
        }
        // Without an active battle the run logs a warning and backs off 1 to 3 hours, skipping the
        // timer-based scheduling below.
        if (worldBoss.Battle is { } battle)
        {
            // An unhit weak point takes precedence when swapping to it is enabled; the most-damage
            // ranking runs only when this condition fails, so once the weak point has been hit the
            // ranking decides.
            if (battle.WeakPoint is { } weakPoint and { } && this.Settings.WorldBossSwapToWeakpoint && !battle.WeakPointHit)
            {
                if (weakPoint != worldBoss.CurrentSegment)
                {
                    response = this.ans.Send(new WorldBossChangeTargetCommand(weakPoint));
                    if (response.IsError)
                    {
                        this.ans.Log.Error("World boss target swap error: " + response.ErrorString, LogSource.WorldBoss);
                        this.SetNextCheckRandom(now, 1, 3);
                        return;
                    }
                    this.ans.Log.Info($"Switched World Boss target to weak point: {weakPoint}.", LogSource.WorldBoss);
                    worldBoss = this.ans.WorldBoss.Event;
                    if (worldBoss == null)
                        return;
                }
            }
            else if (this.Settings.WorldBossSwapMostDamage)
            {
                // Ranks every segment by ScoreSegment; OrderByDescending keeps ties in the order
                // Enum.GetValues returns, so the earliest of the highest-scoring segments wins.
                var bestSegment = Enum.GetValues<WorldBossTowerSegment>()
                    .OrderByDescending(s => ScoreSegment(s, worldBoss, battle))
                    .FirstOrDefault(worldBoss.CurrentSegment);
                if (bestSegment != worldBoss.CurrentSegment)
                {
                    response = this.ans.Send(new WorldBossChangeTargetCommand(bestSegment));
                    if (response.IsError)
                    {
                        this.ans.Log.Error("World boss target swap error: " + response.ErrorString, LogSource.WorldBoss);
                        this.SetNextCheckRandom(now, 1, 3);
                        return;
                    }
                    this.ans.Log.Info($"Switched World Boss target to max damage segment: {bestSegment}.", LogSource.WorldBoss);
                    worldBoss = this.ans.WorldBoss.Event;
                    if (worldBoss == null)
                        return;
                }
            }
        }
        else
        {
            this.ans.Log.Warn("No World Boss fight active.", LogSource.WorldBoss);
            this.SetNextCheckRandom(now, 1, 3);
            return;
        }
        // Takes the earliest of a random 10 to 59 minute delay, the attack timer and the catapult
        // break, with each missing time replaced by the random delay. With 30 minutes drawn and
        // the attack timer 12 minutes away, the next check is in 12 minutes; a time that has
        // already passed makes the next call act at once.
        var candidateMinutes = now.AddMinutes(Random.Shared.Next(10, 60));
        var nextAttackTimer = worldBoss.AttackTimer ?? candidateMinutes;
        var nextCatapultBreak = worldBoss.Catapult?.Breaks ?? candidateMinutes;
        this.NextWorldBossCheck = candidateMinutes < nextAttackTimer
            ? (candidateMinutes < nextCatapultBreak ? candidateMinutes : nextCatapultBreak)
            : (nextAttackTimer < nextCatapultBreak ? nextAttackTimer : nextCatapultBreak);
    }
    /// <summary>
    /// Checks, in order, the scaled catalyst price, the scaled main price against the matching
    /// account resource, the segment restriction, and the level and slot limits; the first failing
    /// check returns false.
    /// </summary>
    private bool CanBuyUpgrade(UpgradeOffer offer, WorldBossCatapult catapult, ulong availableCatalysts, double priceModifier)
    {
        // The catalyst price is scaled by the fraction of time left and rounded up: a raw price of
        // 8 at 0.5 costs 4, and a raw price of 7 at 0.5 also costs 4.
        if ((ulong)Math.Ceiling(offer.RawCatalystPrice * priceModifier) > availableCatalysts)
            return false;

        var adjustedMainPrice = (ulong)Math.Ceiling(offer.RawMainPrice * priceModifier);
        // Reward types not listed here count as zero stock, so only a scaled main price of 0
        // passes for them.
        var availableMainResources = offer.MainPriceType switch
        {
            RewardType.Gold => (ulong)Math.Max(0.0, this.ans.Gold),
            RewardType.LuckyCoins => (ulong)Math.Max(0, this.ans.WheelOfFortune?.LuckyCoins ?? 0),
            RewardType.Wood => (ulong)Math.Max(0, (long?)this.ans.Fortress?.Resources[FortressResourceType.Wood]?.Saved ?? 0),
            RewardType.Stone => (ulong)Math.Max(0, (long?)this.ans.Fortress?.Resources[FortressResourceType.Stone]?.Saved ?? 0),
            RewardType.Souls => (ulong)Math.Max(0, (long?)this.ans.Underworld?.Resources[UnderworldResourceType.Souls]?.Saved ?? 0),
            RewardType.Metal => (ulong)Math.Max(0, this.ans.Blacksmith?.Metal ?? 0),
            RewardType.Arcane => (ulong)Math.Max(0, this.ans.Blacksmith?.Arcane ?? 0),
            _ => 0UL,
        };
        if (availableMainResources < adjustedMainPrice)
            return false;

        // A restricted offer is refused when some existing upgrade carries a different restriction
        // and none carries the same one. Upgrades restricted to segments A and B allow an offer
        // for B, upgrades for A alone refuse it, and unrestricted upgrades never refuse it.
        if (offer.Restriction is { } restriction)
        {
            var blockedByCurrentUpgrade = false;
            foreach (var current in catapult.Upgrades.Where(u => u != null))
            {
                if (current!.Restriction is { } currentRestriction)
                {
                    if (currentRestriction != restriction)
                        blockedByCurrentUpgrade = true;
                    if (currentRestriction == restriction)
                    {
                        blockedByCurrentUpgrade = false;
                        break;
                    }
                }
            }
            if (blockedByCurrentUpgrade)
                return false;
        }

        // A configured maximum of zero or below falls back to level 10.
        var maxLevel = this.Settings.WorldBossUpgradesMaxLevel > 0
            ? this.Settings.WorldBossUpgradesMaxLevel
            : 10;
        // Refuses only when all four slots are filled and each one has another type, has reached
        // the maximum level or shares the offer's restriction; any empty slot lets the offer
        // through.
        if (catapult.Upgrades.All(u => u != null
            && (u.Type != offer.Type
                || u.Amount >= maxLevel
                || u.Restriction == offer.Restriction)))
            return false;

        return true;
    }
    /// <summary>
    /// Scores how much attacking a segment is worth with the current catapult, for the most-damage
    /// retargeting.
    /// </summary>
    private static long ScoreSegment(WorldBossTowerSegment segment, WorldBossEvent worldBoss, WorldBossBattle battle)
    {
        // An unknown or destroyed segment scores -1, below any live segment, which scores at least
        // 0.
        if (!battle.Segments.TryGetValue(segment, out var segmentInfo) || segmentInfo.RemainingHealth == 0)
            return -1;
        var score = 0L;
        if (worldBoss.Catapult is { } catapult)
        {
            foreach (var upgrade in catapult.Upgrades.Where(u => u != null))
            {
                if (upgrade!.Restriction == segment)
                {
                    // Upgrades restricted to this segment add amount times effect value, halved
                    // for types other than Motor: Motor at 3 × 50 adds 150, and Bowl at 2 × 30
                    // adds 30.
                    if (upgrade.Type == WorldBossCatapultUpgradeType.Motor)
                        score += upgrade.Amount * upgrade.EffectVal;
                    else
                        score += (long)upgrade.Amount * upgrade.EffectVal / 2;
                }
            }
        }
        // An unhit weak point adds a flat 10,000 on top of any upgrade bonus.
        if (battle.WeakPoint == segment && !battle.WeakPointHit)
            score += 10_000;
        return score;
    }
    /// <summary>
    /// Picks a uniformly random time between minHours and maxHours ahead; with 1 and 3, a draw of
    /// 0.25 gives 1.5 hours.
    /// </summary>
    private void SetNextCheckRandom(DateTime now, int minHours, int maxHours)
    {
        this.NextWorldBossCheck = now.AddHours(Random.Shared.NextDouble() * (maxHours - minHours) + minHours);
    }
}
