/*
 * Models a gem, built either from a type, id and value or from a packed row of longs. In a row,
 * index 3 holds the id, which decides the gem kind, and index 16 holds the value. ToString picks
 * one of two localized texts depending on whether Identifier is set. The extension methods turn a
 * gem kind into its localized name or into the matching skill type.
 */
using TorleLix.Properties;
using System.Resources;
using System.Text;

namespace TorleLix.Common;

public class Gem : Item
{
    /// <summary>
    /// Looks up localized kind names by the enum member's name.
    /// </summary>
    private static readonly ResourceManager rm = Resources.ResourceManager;

    public Gem(GemType type, int id, int value)
    {
        GemType = type;
        GemIdentifier = id;
        Value = value;
    }

    /// <summary>
    /// The base constructor reads the same row first. The row needs at least 17 entries.
    /// </summary>
    public Gem(long[] data) : base(data)
    {
        GemIdentifier = (int)data[3];
        GemType = IDtoGemType(GemIdentifier);

        Value = (int)data[16];
        // Id 21, for example, gives "itm15_21_1".
        Identifier = $"itm15_{GemIdentifier}_1";
    }

    public GemType GemType { get; }
    public int GemIdentifier { get; }
    public int Value { get; }

    public override string ToString()
        => Identifier == null
            ? string.Format(Resources.ThisHasGem, rm.GetString(GemType.ToString()), Value)
            : string.Format(Resources.ThisisGem, Value, rm.GetString(GemType.ToString()));

    /// <summary>
    /// The id is ignored, so ids 10 and 20 with the same value are equal, because both map to
    /// Strength.
    /// </summary>
    public override bool Equals(object obj)
        => obj is Gem gem && GemType == gem.GemType && Value == gem.Value;

    /// <summary>
    /// Hashes only the two fields that Equals compares, so equal gems get equal hashes.
    /// </summary>
    public override int GetHashCode()
        => ((527 + GemType.GetHashCode()) * 31) + Value.GetHashCode();

    /// <summary>
    /// Each kind has three ids spaced ten apart. For example, 23 maps to Constitution, and an
    /// unlisted id such as 17 gives None.
    /// </summary>
    public static GemType IDtoGemType(int identifier) => identifier switch
    {
        10 or 20 or 30 => GemType.Strength,
        11 or 21 or 31 => GemType.Dexterity,
        12 or 22 or 32 => GemType.Intelligence,
        13 or 23 or 33 => GemType.Constitution,
        14 or 24 or 34 => GemType.Luck,
        15 or 25 or 35 => GemType.All,
        16 or 26 or 36 => GemType.Legendary,
        _ => GemType.None,
    };
}

public static class GemTypeExtensions
{
    /// <summary>
    /// This switch has no default arm, so a GemType value outside these members throws at runtime.
    /// </summary>
    public static string ToLocalizedString(this GemType gemType) => gemType switch
    {
        GemType.None => Resources.None,
        GemType.Strength => Resources.Strength,
        GemType.Dexterity => Resources.Dexterity,
        GemType.Intelligence => Resources.Intelligence,
        GemType.Constitution => Resources.Constitution,
        GemType.Luck => Resources.Luck,
        GemType.All => Resources.All,
        GemType.Legendary => Resources.Legendary,
    };

    /// <summary>
    /// Constitution maps to Endurance. All, Legendary and None have no single skill and give null.
    /// </summary>
    public static Skilltype? ToSkillType(this GemType gemType) => gemType switch
    {
        GemType.Strength => Skilltype.Strength,
        GemType.Dexterity => Skilltype.Dexterity,
        GemType.Intelligence => Skilltype.Intelligence,
        GemType.Constitution => Skilltype.Endurance,
        GemType.Luck => Skilltype.Luck,
        _ => null,
    };
}
