namespace TorleLix.Common;

/// <summary>Fortress buildings; the server building id is the value + 1.</summary>
public enum FortressBuildingType
{
    Fortress, Worker, Wooder, Stoner, GemMine, Academy, Guild, Barracks, MagicTower, Treasury, Forge, Wall, GroupBonus,
    None, GemSearch
}
