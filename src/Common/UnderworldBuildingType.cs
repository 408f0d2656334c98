namespace TorleLix.Common;

/// <summary>Underworld buildings; the value is the server id.</summary>
public enum UnderworldBuildingType
{
    None = 0,
    HeartOfDarkness = 1, Gate, GoldPit, SoulExtractor, GoblinPit, TortureChamber, GladiatorTrainer, TrollBlock,
    TimeMachine, Keeper
}
