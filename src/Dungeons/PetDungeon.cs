/*
 * Represents one pet dungeon of an account and fights it. The monster lists for every dungeon type
 * are loaded once from a remote JSON resource, shared by all instances, and indexed by the
 * Progress counter to pick the current opponent. enterManual simulates the account's top three
 * pets of the dungeon's class against that opponent and picks one of the best. It then sends the
 * fight for the current Progress, refreshes the account and hands the response to LogFight.
 * Parsing the resource also fills Pet.PetNames as a side effect.
 */
using TorleLix.Api;
using TorleLix.Common;
using TorleLix.Properties;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace TorleLix.Dungeons
{
    public class PetDungeon(Account acc, DungeonType type) : GameElement("Dungeon", acc, TorleLix.Common.LogSource.Pet), IDungeon, IOpponentCollectionBase
    {
        private readonly Account sk = acc;

        public bool IsUnlocked { get; set; }

        /// <summary>
        /// The dungeon counts as completed once Progress has run past the last monster, so
        /// CurrentMonster yields null.
        /// </summary>
        public bool Completed => CurrentMonster == null;

        /// <summary>
        /// Reading this forces the lazy load on first use, and all instances share the result.
        /// </summary>
        internal static ReadOnlyDictionary<DungeonType, List<Common.Monster>> MonsterList => MonsterGlobalInfos.Value.AsReadOnly();

        /// <summary>
        /// The indexer throws KeyNotFoundException when the loaded data has no entry for Type, for
        /// example after a failed load that left the dictionary empty.
        /// </summary>
        public ReadOnlyCollection<Common.Monster> Monster => MonsterList[Type].AsReadOnly();

        public DungeonType Type { get; } = type;

        public bool IsOpen => IsUnlocked && !Completed;

        public int Progress { get; set; }

        /// <summary>
        /// Progress is one-based. With 20 monsters, Progress 1 gives Monster[0], Progress 20 gives
        /// Monster[19] and Progress 21 gives null. Progress 0 or below also gives Monster[0].
        /// </summary>
        public Common.Monster CurrentMonster
        {
            get
            {
                var monsterCount = Monster.Count;
                if (Progress > monsterCount)
                {
                    return null;
                }
                return Progress <= 0 ? Monster[0] : Monster[Progress - 1];
            }
        }

        public DateTime NextFreeAttempt()
        {
            return Account.NextFreePetDungeon;
        }

        public void enterManual()
        {
            // Only pet dungeon types are accepted here, and other types throw.
            if (!Type.IsPetDungeon())
            {
                throw new InvalidOperationException("Normal Dungeons must be entered through a Dungeon");
            }

            var petClass = Type.GetPetClass();

            var enemy = CurrentMonster;

            // A finished dungeon has no opponent, so nothing is sent.
            if (enemy == null)
            {
                return;
            }

            var fightSimulator = new FightSimulator();
            // Each candidate pet gets a simulated win ratio against the current enemy, and the
            // list is sorted best first.
            var rates = Account.PetCollection.TopThreePets(petClass)
                .Select(petElem => (pet: petElem, rate: fightSimulator.SimulatePetDungeon(petElem, enemy, null).WinRatio))
                .OrderByDescending(a => a.rate)
                .ToList();
            if (rates.IsEmpty())
            {
                Info(Resources.keinpassenderGegner);
                return;
            }

            var topRate = rates.First().rate;
            // TakeWhile keeps every pet tied with the best ratio, and MinBy over a random key
            // picks one of them. With ratios 0.9, 0.9 and 0.7, either 0.9 pet may fight.
            var (pet, rate) = rates.TakeWhile(a => a.rate >= topRate).MinBy(_ => Random.Shared.Next());

            InfoFmt(Resources.PetDungeonEnter, Type.ToLocalizedString(), pet.getName(), Math.Round(rate, 2), enemy.Name);
            // The command carries the Progress value read before the fight, which names the level
            // being attacked.
            var response = Account.Send(new PetDungeonFightCommand(Progress, pet));
            if (response.IsError)
            {
                Debug($"Error in Pet.EnterDungeon:{response.ErrorString}");
                return;
            }

            // The account is refreshed before logging, and LogFight relies on Progress already
            // showing the outcome.
            Account.update();

            if (response.FightResponse is {} fightResponse)
            {
                LogFight(fightResponse, pet, enemy);
                if (fightResponse.Reward.Won)
                {
                    // Only won fights are stored, and only when the setting is on. A failed store
                    // just logs a warning.
                    if (this.Settings.DungeonSaveFightReport && sk.Send(new StoreLastFightCommand()).IsError)
                    {
                        Warn("Could not store pet dungeon fight");
                    }
                }
            }
        }

        /// <summary>
        /// The loader runs once per process and blocks on the async update. A null result or any
        /// exception leaves an empty dictionary that is never reloaded.
        /// </summary>
        internal static readonly Lazy<Dictionary<DungeonType, List<Common.Monster>>> MonsterGlobalInfos = new(() =>
        {
            try
            {
                return TorleLixApi.Resources.UpdateResourceAsync(RemoteResource.Pets, ParsePetDungeons).Result ?? [];
            }
            catch (Exception e)
            {
                Log.GeneralLog.writeLog(e);
                return [];
            }
        });

        /// <summary>
        /// Returns null for empty input, a null deserialization result or any exception during
        /// parsing. Sections whose name is not a pet class are logged and skipped.
        /// </summary>
        public static Dictionary<DungeonType, List<Common.Monster>> ParsePetDungeons(string rawValue)
        {
            if (string.IsNullOrEmpty(rawValue))
            {
                return null;
            }

            try
            {
                var deserialized = JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.Nodes.JsonArray>>(rawValue, SFSerializerContext.Default.DictionaryStringJsonArray);

                if (deserialized is null)
                {
                    return null;
                }

                var petDungeonDictionary = new Dictionary<DungeonType, List<Common.Monster>>();

                foreach (var (petClassStr, petDungeonJsonArray) in deserialized)
                {
                    var monsters = new List<Common.Monster>();
                    // Section names are matched to PetClass without regard to case.
                    if (petClassStr == null || !Enum.TryParse(petClassStr, true, out PetClass petClass))
                    {
                        Log.GeneralLog.writeLog($"Could not parse pet file section {petClassStr}", TorleLix.Common.LogWeight.Error, TorleLix.Common.LogSource.Pet);
                        continue;
                    }

                    var dungeonType = petClass.GetDungeonType();

                    var levelList = new List<string>();
                    foreach (var petDungonNode in petDungeonJsonArray)
                    {
                        // A null element ends reading of that array, so any monsters listed after
                        // it are dropped.
                        if (petDungonNode == null)
                        {
                            break;
                        }
                        // Warrior is passed as the fallback class for this entry.
                        var classId = petDungonNode.Get("class", ClassType.Warrior);
                        var name = petDungonNode.Get<string>("name");
                        levelList.Add(name);
                        var monster = PetDungeonMonster.Create(classId,
                                                               petDungonNode.Get<int>("level"),
                                                               petDungonNode.Get<int>("strength"),
                                                               petDungonNode.Get<int>("dexterity"),
                                                               petDungonNode.Get<int>("intelligence"),
                                                               petDungonNode.Get<int>("constitution"),
                                                               petDungonNode.Get<int>("luck"),
                                                               petDungonNode.Get<long>("life"),
                                                               petDungonNode.Get<int>("id"),
                                                               petClass,
                                                               name);
                        monsters.Add(monster);
                    }
                    // The names are kept in file order and replace any earlier list for this
                    // class.
                    Pet.PetNames[petClass] = levelList;
                    // Add throws if two sections map to the same dungeon type, and the catch then
                    // discards the whole file by returning null.
                    petDungeonDictionary.Add(dungeonType, monsters);
                }
                return petDungeonDictionary;
            }
            catch (Exception e)
            {
                Log.GeneralLog.writeLog("Could not parse pets", TorleLix.Common.LogWeight.Error, TorleLix.Common.LogSource.Dungeon, e);
                return null;
            }
        }

        public override string ToString() => $"{Resources.ResourceManager.GetString(Type.ToString())} ({Progress}): {CurrentMonster?.Name}";

        public void LogFight(FightResponse fr, Pet pet, Common.Monster enemy)
        {
            // Only monsters built by ParsePetDungeons are logged, and any other enemy is ignored.
            if (enemy is not PetDungeonMonster staticPetDungeonMonster)
            {
                return;
            }

            // After a win, Progress has already advanced, so the level just beaten is Progress -
            // 1. After a loss, Progress is unchanged.
            var progress = fr.Reward.Won ? Progress - 1 : Progress;

            // A win at Progress 26 or higher is reported as completing the dungeon instead of as a
            // step.
            if (fr.Reward.Won && Progress >= 26)
            {
                InfoFmt(Resources.PetDungeonCompleted, Type.ToLocalizedString());
            }
            else
            {
                var infoText = fr.Reward.Won ? Resources.PetDungeonErfolg : Resources.PetDungeonNiederlage;
                InfoFmt(infoText, Type.ToLocalizedString(), progress, Progress);
            }

            var sb = new System.Text.StringBuilder();
            // A pet with zero health is refreshed first so the header shows its current value.
            if (pet.ToFightable().Health == 0)
            {
                pet.RefreshInfos();
            }
            sb.AppendLine($"{pet.Name} ({pet.ToFightable().Health}) <=> {staticPetDungeonMonster.Name} ({staticPetDungeonMonster.Health})");
            foreach (var round in fr.Rounds)
            {
                sb.AppendLine($"{round.YourNewLife} <=> {round.FoeNewLife}");
            }
            // Last throws if the response holds no rounds.
            var lastRound = fr.Rounds.Last();
            // No percentage is shown when the foe ended below zero or the monster's health is
            // zero, which also avoids dividing by zero.
            if (lastRound.FoeNewLife < 0 || staticPetDungeonMonster.Health == 0)
            {
                _ = sb.AppendLine($"{Resources.Restleben}: {lastRound.YourNewLife} <=> {lastRound.FoeNewLife}");
            }
            else
            {
                // For example, 250 remaining life against a monster health of 1000 gives 25%.
                var remainingLife = Math.Round((lastRound.FoeNewLife / (double)staticPetDungeonMonster.Health) * 100, 2);
                _ = sb.AppendLine($"{Resources.Restleben}: {lastRound.YourNewLife} <=> {lastRound.FoeNewLife} ({remainingLife}%)");
            }
            Info(sb.ToString());
        }
    }
}
