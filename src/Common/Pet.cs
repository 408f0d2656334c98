using TorleLix.Dungeons;
using TorleLix.Pets;

namespace TorleLix.Common;

/// <summary>
/// One of the 100 pets: pet Number (1 to 20) of an element has the Index (element - 1) * 20 + Number. A level
/// of 0 means the pet is not found yet.
/// </summary>
public sealed class Pet(PetCollection collection, int index) : GameElement("Pet", collection.Account, LogSource.Pet)
{
    /// <summary>Names of the pets of each element in pet order, from the pet resource.</summary>
    public static Dictionary<PetClass, List<string>> PetNames { get; } = [];

    public int Index { get; } = index;
    public PetClass Element => (PetClass)((Index - 1) / 20 + 1);
    public int Number => (Index - 1) % 20 + 1;
    public int Level { get; set; }
    public int FedToday { get; set; }
    public ClassType Class { get; set; } = ClassType.Warrior;
    public long Strength { get; set; }
    public long Dexterity { get; set; }
    public long Intelligence { get; set; }
    public long Constitution { get; set; }
    public long Luck { get; set; }
    public long Health { get; set; }

    public string Name => PetNames.GetValueOrDefault(Element)?.ElementAtOrDefault(Number - 1) ?? $"{Element} {Number}";

    public string getName() => Name;

    public bool CanBeFound => Level <= 0;

    public static int IndexFromNumber(PetClass element, int number) => ((int)element - 1) * 20 + number;

    /// <summary>Whether a quest at the location, ending at the time, can find this pet.</summary>
    public bool RequirementsMet(QuestLocation location, DateTime time) =>
        PetRequirements.GetRequirements(Account, Element, Number) is { Find: FindLocation.Quest } requirements &&
        requirements.AreRequirementsMet(time, location);

    /// <summary>The pet as a fighter, built like the pets of the pet dungeons.</summary>
    public IFightable ToFightable() => PetDungeonMonster.Create(Class, Level, Strength, Dexterity, Intelligence,
        Constitution, Luck, Health, Number - 1, Element, Name);

    public void RefreshInfos() => Account.update();

    public bool FeedIt()
    {
        var response = Account.Send(new FeedPetCommand(this));
        if (response.IsError)
        {
            Warn($"Could not feed {Name}: {response.ErrorString}");
            return false;
        }

        // A response with the pets list has already counted the feed.
        if (response["ownpets"] is null)
            FedToday++;
        Info($"Fed {Name} ({Element.LocalizedName()}, level {Level})");
        return true;
    }
}
