/*
 * Builds another player's profile from the server's '/'-separated save list, then adds fortress
 * details from a second list. FromCharacterSave splits the text, turns down lists shorter than
 * SaveSize (40) entries, and reads fixed indices as 64-bit numbers. Class, race and portrait come
 * from the portrait fields. UpdateFromFortressInfo fills archer and mage counts and the possible
 * wood and stone loot on an existing player; PossibleResources stays null until that call
 * succeeds.
 */
using TorleLix.Commands;

namespace TorleLix.Common;

/// <summary>
/// Another player's profile as the server shows it. The list of key otherplayersavecharacter is laid
/// out by the Save* indices (the portrait fields, 17-29, as <see cref="CharacterImage"/> reads them);
/// the list of key otherplayerfortressinfo by the Fortress* indices.
/// </summary>
public class OtherPlayer(Server server) : Player(server)
{
    /// <summary>
    /// Indices 0-12 hold single values; base attributes start at 30 and bonus attributes at 35.
    /// SaveSize is the least list length FromCharacterSave accepts.
    /// </summary>
    public const int SavePlayerId = 0, SaveLevel = 1, SaveExperience = 2, SaveExperienceForNextLevel = 3, SaveHonor = 4,
        SaveRank = 5, SaveArmor = 6, SaveMinDamage = 7, SaveMaxDamage = 8, SaveMount = 9, SavePortalLifeBonus = 10,
        SavePortalDamageBonus = 11, SaveGladiator = 12, SaveBaseAttributes = 30, SaveBonusAttributes = 35, SaveSize = 40;
    /// <summary>
    /// UpdateFromFortressInfo needs at least FortressLootStone + 1 = 4 entries.
    /// </summary>
    public const int FortressArchers = 0, FortressMages = 1, FortressLootWood = 2, FortressLootStone = 3;

    public int SoldierAdvice { get; set; }
    public int FortressArcherCount { get; set; }
    public int FortressMageCount { get; set; }

    /// <summary>
    /// What an attack on the fortress could bring; null until the fortress info is known.
    /// </summary>
    public EnumMap<CostType, int>? PossibleResources { get; set; }

    /// <summary>
    /// Returns null for a list of fewer than 40 entries, e.g. one of 39; otherwise every field
    /// below is read, and text that is no number becomes 0.
    /// </summary>
    public static OtherPlayer? FromCharacterSave(string raw, Account acc)
    {
        var data = SFTools.MakeList(raw);
        if (data.Count < SaveSize)
            return null;
        // Reads an entry as long, with 0 for text that is no number.
        long At(int index) => data[index].ConvertToInt64(0);
        // Mount stays null for a code the Mount enum does not define. Class and race keep only the
        // lower 16 bits of their portrait fields.
        var player = new OtherPlayer(acc.Server)
        {
            PlayerID = (int)At(SavePlayerId),
            Level = (int)At(SaveLevel),
            Experience = At(SaveExperience),
            ExperienceForNextLevel = At(SaveExperienceForNextLevel),
            Honor = At(SaveHonor),
            Rank = (int)At(SaveRank),
            Armor = (int)At(SaveArmor),
            MinDamageBase = At(SaveMinDamage),
            MaxDamageBase = At(SaveMaxDamage),
            Mount = Enum.IsDefined((Mount)At(SaveMount)) ? (Mount)At(SaveMount) : null,
            PortalLifeBonus = (int)At(SavePortalLifeBonus),
            PortalDamageBonus = (int)At(SavePortalDamageBonus),
            Gladiator = (int)At(SaveGladiator),
            Class = (ClassType)SFTools.LowerBits(data[CharacterImage.SG_CLASS]),
            Race = (RaceType)SFTools.LowerBits(data[CharacterImage.SG_RACE]),
            Portrait = new CharacterImage(data),
        };
        // A skill valued s reads its base value at 30 + s - 1 and its bonus at 35 + s - 1, so a
        // skill valued 1 reads indices 30 and 35.
        foreach (var skill in Enum.GetValues<Skilltype>())
        {
            player.BaseAttributes[skill] = At(SaveBaseAttributes + (int)skill - 1);
            player.BonusAttributes[skill] = At(SaveBonusAttributes + (int)skill - 1);
        }
        return player;
    }

    /// <summary>
    /// Leaves the player unchanged when the list has fewer than 4 entries; an empty string splits
    /// to a single 0 and is also ignored.
    /// </summary>
    public void UpdateFromFortressInfo(string raw)
    {
        var data = SFTools.MakeLongList(raw);
        if (data.Length <= FortressLootStone)
            return;
        FortressArcherCount = (int)data[FortressArchers];
        FortressMageCount = (int)data[FortressMages];
        // A new map holding wood and stone replaces any earlier PossibleResources.
        PossibleResources = new EnumMap<CostType, int>(0)
        {
            [CostType.Wood] = (int)data[FortressLootWood],
            [CostType.Stone] = (int)data[FortressLootStone],
        };
    }
}
