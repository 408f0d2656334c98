namespace TorleLix.Pets;

/// <summary>Where a pet is found.</summary>
public enum FindLocation
{
    Quest, CharmStore, Toilet, GemMine, WeaponStore
}
