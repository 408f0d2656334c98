/*
 * Holds one class's numeric multipliers and its main attribute. Its required init-only properties
 * force every value to be given at creation and block reassignment after that.
 */
namespace TorleLix.Common;

public class ClassConfiguration
{
    public required double WeaponMultiplier { get; init; }
    public required int WeaponGemMultiplier { get; init; }
    public required int WeaponAttributeMultiplier { get; init; }
    public required double HealthMultiplier { get; init; }
    public required double ItemArmorMultiplier { get; init; }
    public required Skilltype MainAttribute { get; init; }
    public required double ItemBonusMultiplier { get; init; }
    public required double ArmorMultiplier { get; init; }
    public required double MaxArmorReduction { get; init; }
    public required double DamageMultiplier { get; init; }
}
