using TorleLix.Dungeons;

namespace TorleLix.Common;

/// <summary>
/// The account's pets and pet arena. Layouts: ownpets holds the levels of the 100 pets (by Index), their feeds
/// today, then from Fruits on five values a list (Shadow to Water) and the single values at the constants,
/// from DungeonProgress on the pet dungeons (below 0 locked, else the monster fought next less one);
/// ownpetsstats holds 7 values a pet: class, strength, dexterity, intelligence, constitution, luck, health.
/// </summary>
public sealed class PetCollection(Account acc) : GameElement("PetCollection", acc, LogSource.Pet)
{
    public const int PetCount = 100, FedToday = 100, FruitCounts = 200, ExploredCounts = 205, FightsDoneFlags = 210,
        Enemy = 215, NextFreeFightTime = 216, EnemyLevel = 217, EnemyPets = 218, PetRank = 219, PetHonor = 220,
        DungeonProgress = 221, StatsPerPet = 7;

    public Pet[] Pets { get; private set; } = [];
    public EnumMap<PetClass, int> Fruits { get; } = new();
    public EnumMap<PetClass, int> ExploredPetCounts { get; } = new();
    public EnumMap<PetClass, bool> FightsDone { get; } = new();
    public long EnemyID { get; private set; }
    public DateTime NextFreeFight { get; private set; }
    public int EnemyLevelTotal { get; private set; }
    public int EnemyPetCount { get; private set; }
    public int Rank { get; private set; }
    public int Honor { get; private set; }

    /// <summary>The pet dungeon of each element, by its dungeon type.</summary>
    public IReadOnlyDictionary<DungeonType, PetDungeon> Dungeons { get; } = Enum.GetValues<PetClass>()
        .Where(c => c != PetClass.None).ToDictionary(c => c.GetDungeonType(), c => new PetDungeon(acc, c.GetDungeonType()));

    public int TotalNumberOfCollectedPets => Pets.Count(p => p.Level > 0);

    public IEnumerable<Pet> TopThreePets(PetClass element) =>
        Pets.Where(p => p.Element == element && p.Level > 0).OrderByDescending(p => p.Level).Take(3);

    /// <summary>The pets, created on the first update.</summary>
    private Pet[] AllPets() =>
        Pets = Pets.Length > 0 ? Pets : [.. Enumerable.Range(1, PetCount).Select(i => new Pet(this, i))];

    public void UpdateOwnPets(string ownpets)
    {
        var data = SFTools.MakeLongList(ownpets);
        foreach (var pet in AllPets())
        {
            pet.Level = (int)data[pet.Index - 1];
            pet.FedToday = (int)data[FedToday + pet.Index - 1];
        }

        for (var element = PetClass.Shadow; element <= PetClass.Water; element++)
        {
            var i = (int)element - 1;
            Fruits[element] = (int)data[FruitCounts + i];
            ExploredPetCounts[element] = (int)data[ExploredCounts + i];
            FightsDone[element] = data[FightsDoneFlags + i] != 0;
            var dungeon = Dungeons[element.GetDungeonType()];
            (dungeon.IsUnlocked, dungeon.Progress) = (data[DungeonProgress + i] >= 0, (int)data[DungeonProgress + i] + 1);
        }

        EnemyID = data[Enemy];
        NextFreeFight = Account.Server.GetLocalTime(data[NextFreeFightTime]);
        EnemyLevelTotal = (int)data[EnemyLevel];
        EnemyPetCount = (int)data[EnemyPets];
        Rank = (int)data[PetRank];
        Honor = (int)data[PetHonor];
    }

    public void UpdatePetStats(string ownpetsstats)
    {
        var data = SFTools.MakeLongList(ownpetsstats);
        foreach (var pet in AllPets())
        {
            var o = (pet.Index - 1) * StatsPerPet;
            pet.Class = (ClassType)data[o];
            (pet.Strength, pet.Dexterity, pet.Intelligence, pet.Constitution, pet.Luck, pet.Health) =
                (data[o + 1], data[o + 2], data[o + 3], data[o + 4], data[o + 5], data[o + 6]);
        }
    }
}
