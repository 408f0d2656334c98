/*
 * Runs the pet chores for one account: feeding pets with the collected fruits, unlocking pet nests
 * and hatching pets, choosing an arena habitat and fighting, and turning surplus fruit into juice
 * potions. Each repeating chore keeps its own next-check time in a private field and returns early
 * until that time has passed. The calls need no fixed order, but all of them read the same
 * Account.PetCollection, so feeding or juice production changes the fruit counts and pet levels
 * that later calls see.
 */
using TorleLix.Properties;


namespace TorleLix.Common;

public sealed class PetTasker(Account account) : Tasker(account, LogSource.Pet)
{
    /// <summary>
    /// The three timestamps start at DateTime.MinValue, so the first call of each chore always
    /// runs; afterwards they throttle the chores independently.
    /// </summary>
    private DateTime NextJuiceCheck;
    private DateTime NextPetArenaCheck;
    private DateTime NextPetFeedCheck;

    public void DoFeedPets()
    {
        if (Settings.PetsFeedMode is PetFeedMode.None) return;

        var now = DateTime.Now;
        if (NextPetFeedCheck > now) return;

        // The timer is set before any work is done, so the next attempt waits 7 to 13 minutes even
        // if feeding stops early.
        NextPetFeedCheck = now.AddMinutesRandom(7, 13); // sec: 420 - 780

        Func<IEnumerable<Pet>, Pet?> petToFeedFunc = Settings.PetsFeedMode switch
        {
            PetFeedMode.None => (IEnumerable<Pet> _) => (Pet?)null,
            PetFeedMode.LowestLevel => (IEnumerable<Pet> pets) => pets.MinBy(p => (p.Level, -p.Index)),
            PetFeedMode.HighestLevel => (IEnumerable<Pet> pets) => pets.MaxBy(p => (p.Level, p.Index)),
            PetFeedMode.HighestIndex => (IEnumerable<Pet> pets) => pets.MaxBy(p => p.Index),
            PetFeedMode.PriorityList => (IEnumerable<Pet> pets) =>
            {
                var element = pets.Select(p => p.Element).Distinct().Single();
                // The configured numbers for this element are turned into pet indexes in priority
                // order, and Join keeps that order, so the first priority entry still in the
                // candidate list wins.
                return Settings.GetPetFeedingPriority(element)
                               .Select(number => Pet.IndexFromNumber(element, number))
                               .Join(pets, index => index, pet => pet.Index, (_, pet) => pet)
                               .FirstOrDefault();
            }
        };

        // Once the summed explored counts reach 100, pets may be fed up to level 200; below that
        // the limit is 100. For example, a total of 99 keeps the limit at 100.
        var type = Account.PetCollection.ExploredPetCounts.Values.Sum();
        int maxLevel = type >= 100 ? 200 : 100;

        int bowlCapacity = Account.EventEffects.HasFlag(EventEffect.AssemblyOfAwesomeAnimals) ? 9 : 3;

        Span<PetClass> elements = Enum.GetValues<PetClass>();
        foreach (var element in elements)
        {
            var fruits = Account.PetCollection.Fruits[element];
            // One pass per fruit of this element: the candidate list is rebuilt each time because
            // feeding changes levels and FedToday.
            for (int i = 0; i < fruits; i++)
            {
                // Level 0 pets are left out, and so are pets already at the cap.
                var petsToFeed = Account.PetCollection.Pets
                                              .Where(p => p.Element == element &&
                                                          p.Level > 0 &&
                                                          p.Level < maxLevel);

                // Class exclusions apply only to the level and index modes; the priority list is
                // used as configured.
                if (Settings.PetsFeedMode is PetFeedMode.LowestLevel
                                          or PetFeedMode.HighestLevel
                                          or PetFeedMode.HighestIndex)
                {
                    var ignore = Settings.PetsFeedIgnore;
                    if (ignore.HasFlag(ExcludeClass.Mage))
                    {
                        petsToFeed = petsToFeed.Where(p => p.Class is not ClassType.Mage);
                    }

                    if (ignore.HasFlag(ExcludeClass.Scout))
                    {
                        petsToFeed = petsToFeed.Where(p => p.Class is not ClassType.Scout);
                    }

                    if (ignore.HasFlag(ExcludeClass.Warrior))
                    {
                        petsToFeed = petsToFeed.Where(p => p.Class is not ClassType.Warrior);
                    }
                }

                var petList = petsToFeed.ToList();

                if (Settings.PetFeedMaxAmountEnable)
                {
                    // Once the number of pets already fed today reaches the limit, only those pets
                    // stay eligible, so no new pet is started. With a limit of 3 and three pets
                    // fed, only those three can take more fruit.
                    if (petList.Count(p => p.FedToday > 0) >= Settings.PetFeedMaxAmount)
                    {
                        petList = petList.Where(p => p.FedToday > 0).ToList();
                    }
                }

                // A pet stops taking fruit for the day once FedToday reaches the bowl capacity,
                // which is 3, or 9 during the event effect.
                petList = petList.Where(p => p.FedToday < bowlCapacity)
                                  .ToList();

                if (!petList.Any()) break;
                // A false result from FeedIt ends this element; a null pick does not, because null
                // is not false, so the loop just moves to the next fruit.
                if (petToFeedFunc(petList)?.FeedIt() is false) break;
            }
        }
    }

    public void UnlockPetFeature()
    {
        if (!Settings.PetsUseEggs) return;

        // ToList copies the features before the unlock commands are sent, so the loop does not
        // walk the live collection while it is being used.
        foreach (var achievement in Account.UnlockableFeatures
                                            .Where(f => f.Type is UnlockableFeatureType.PetNest
                                                     or UnlockableFeatureType.Pet)
                                            .ToList())
        {
            Account.Send(new UnlockFeatureCommand(achievement.Type, achievement.SubType));
            var info = achievement.Type switch
            {
                UnlockableFeatureType.PetNest => Resources.PetNestActivated,
                UnlockableFeatureType.Pet     => string.Format(Resources.PetHatched,
                                                                   ((PetClass)(achievement.SubType / 20 + 1))
                                                                  .LocalizedName()),
                _ => "",
                };
            Info(info);
        }
    }

    public void DoPetArenaFight()
    {
        if (!Settings.PetArenaEnable) return;

        var now = DateTime.Now;
        if (NextPetArenaCheck > now) return;

        var collection = Account.PetCollection;
        var enemyId = collection.EnemyID;
        // An enemy id of 0 means there is no opponent yet, so nothing is attempted and the timer
        // is left unchanged.
        if (enemyId is 0) return;

        var nextFreeFight = collection.NextFreeFight;
        if (nextFreeFight > now) return;

        if (!Account.IsActive) return;

        // Elements whose fight is already done are left out. The others become (element, summed
        // pet level) pairs sorted from weakest to strongest, so the first entry is the weakest
        // habitat still available.
        var habitats = collection.Pets
                                   .Where(p => !collection.FightsDone[p.Element])
                                   .GroupBy(p => p.Element)
                                   .Select(g => (PetElement: g.Key, Level: g.Sum(p => p.Level)))
                                   .OrderBy(kvp => kvp.Level)
                                   .ToList();

        var habitatToFight = GetHabitatToFightWith(habitats);
        if (habitatToFight is PetClass.None)
        {
            // If no rule picks a habitat, the weakest remaining habitat is used.
            habitatToFight = habitats.FirstOrDefault().PetElement;
        }

        if (habitatToFight is PetClass.None)
        {
            Warn("Error while choosing habitat to fight in pet arena");
            return;
        }

        // After the account update, the free-fight time is checked again against the same now, so
        // a fight that became unavailable is not sent.
        Account.update();

        if (collection.NextFreeFight > now) return;

        // The next check is set before sending, so both the error path and the success path wait
        // 15 to 17 minutes.
        NextPetArenaCheck = now.AddMinutesRandom(15, 17);
        var fight = new PetPVPFightCommand(collection.EnemyID, habitatToFight);
        var response = Account.Send(fight);
        if (response.IsError)
        {
            Error($"Pet arena fight error: {response.ErrorString}");
            WarnFmt(Resources.TryAgainIn, 15);
            return;
        }

        if (response.FightResponse is { } fightInfo)
        {
            var log = fightInfo.Reward.Won ? Resources.PetAttackSuccess : Resources.PetAttackLost;
            InfoFmt(log, habitatToFight, "pet opponent");
        }
    }

    PetClass GetHabitatToFightWith(List<(PetClass PetElement, int Level)> habitats)
    {
        var collection = Account.PetCollection;
        var enemyLevel = collection.EnemyLevelTotal;
        // Without any level 200 pet, the weakest habitat whose summed level beats the enemy total
        // is chosen.
        if (!collection.Pets.Any(p => p.Level >= 200))
        {
            return habitats.FirstOrDefault(z => z.Level > enemyLevel).PetElement;
        }

        var enemyPetCount = collection.EnemyPetCount;

        // With a level 200 pet, a habitat must also have at least as many pets as the enemy.
        foreach (var (petClass, habitatLevel) in habitats)
        {
            var count = collection.Pets.Count(p => p.Element == petClass);
            if (habitatLevel > enemyLevel && count >= enemyPetCount)
            {
                return petClass;
            }
        }

        // If any habitat has no more than two pets beyond the enemy count, the weakest habitat
        // habitats[0] is returned. The list cannot be empty here, because Any found an element.
        if (habitats.Any(z => enemyPetCount + 2 >= collection.Pets.Count(p => p.Element == z.PetElement)))
        {
            return habitats[0].PetElement;
        }

        // Otherwise a margin of 20 is required: against an enemy total of 500, a habitat needs at
        // least 520.
        return habitats.FirstOrDefault(z => z.Level >= enemyLevel + 20).PetElement;
    }

    public void DoJuiceProduction()
    {
        if (!Settings.JuiceEnable || !Account.Server.Witch.AllRolesUnlocked) return;

        if (Account.PetCollection.Pets.IsEmpty()) return;

        var now = DateTime.Now;
        if (NextJuiceCheck > now) return;

        foreach (var type in Enum.GetValues<PetClass>())
        {
            var fruits = Account.PetCollection.Fruits[type];
            // The None element keeps int.MaxValue, so fruits minus minKeep is never positive and
            // that element is skipped.
            var minKeep = type switch
            {
                PetClass.None   => int.MaxValue,
                PetClass.Shadow => Settings.JuiceMinShadow,
                PetClass.Light  => Settings.JuiceMinLight,
                PetClass.Earth  => Settings.JuiceMinEarth,
                PetClass.Fire   => Settings.JuiceMinFire,
                PetClass.Water  => Settings.JuiceMinWater,
            };

            var fruitsToExtract = fruits - minKeep;
            // Every 10 fruit above the minimum make one potion: 57 fruit with a minimum of 20 give
            // 37 / 10 = 3 potions.
            var potionsToCreate = fruitsToExtract / 10;

            if (potionsToCreate <= 0) continue;

            var count = 0;

            for (var j = 0; j < potionsToCreate; j++)
            {
                if (!Account.Bag.MakeFreeSlot().HasValue)
                {
                    Warn(Resources.JuiceNoFreeSpace);
                    WarnFmt(Resources.TryAgainIn, 15);
                    NextJuiceCheck = now.AddMinutesRandom(15, 16);
                    break;
                }

                // The potion positions are recorded before producing, so the new potion can be
                // found afterwards as the one position that was not there before.
                var oldPotions = Account.Bag.GetItems<Potion>()
                                               .Select(a => a.Item1)
                                               .ToHashSet();
                var response = Account.Send(new ProduceJuiceCommand(type));
                if (response.IsError)
                {
                    WarnFmt(Resources.JuiceProduceError, type.ToLocalizedString(), j + 1, potionsToCreate,
                                      response.ErrorString);
                    WarnFmt(Resources.TryAgainIn, 30);
                    NextJuiceCheck = now.AddMinutesRandom(30, 35);
                    break;
                }

                count++;

                var bagPos = Account.Bag.GetItems<Potion>()
                                             .Where(a => !oldPotions.Contains(a.Item1))
                                             .Select(a => a.Item1)
                                             .ToList();

                // If the difference is not exactly one position, the potion cannot be identified,
                // so no behaviour is applied to it.
                if (bagPos.Count is not 1)
                {
                    //shouldn't happen, but potion could be added after shop generation
                    Warn(Resources.JuicePotionUnavailable);
                    continue;
                }

                var pos = bagPos.First();
                var behaviour = type switch
                {
                    PetClass.None   => JuiceBehaviour.AlwaysSell,
                    PetClass.Shadow => Settings.JuiceBehaviourShadow.GetEnum(),
                    PetClass.Light  => Settings.JuiceBehaviourLight.GetEnum(),
                    PetClass.Earth  => Settings.JuiceBehaviourEarth.GetEnum(),
                    PetClass.Fire   => Settings.JuiceBehaviourFire.GetEnum(),
                    PetClass.Water  => Settings.JuiceBehaviourWater.GetEnum(),
                };

                switch (behaviour)
                {
                    case JuiceBehaviour.AlwaysStore:
                        // do nothing, potion is already in correct pos
                        break;
                    case JuiceBehaviour.UseOrSell:
                        Account.Taskers.Potion.DoUsePotions(false);
                        // A potion still in the slot after DoUsePotions was not used, so it is
                        // sold.
                        if (Account.Bag[pos] is { Position: ItemType.Potion })
                        {
                            Account.Bag.Sell(pos);
                        }

                        break;
                    case JuiceBehaviour.UseOrStore:
                        Account.Taskers.Potion.DoUsePotions(false);
                        break;
                    case JuiceBehaviour.AlwaysSell:
                        if (Account.Bag[pos] is { Position: ItemType.Potion })
                        {
                            Account.Bag.Sell(pos);
                        }

                        break;
                }
            }

            if (count > 0)
            {
                InfoFmt(Resources.JuiceProducedLog, count, type.ToLocalizedString());
            }

            // A timer set by a failure stops the remaining elements in this run as well.
            if (NextJuiceCheck > now) break;
        }
    }
}
