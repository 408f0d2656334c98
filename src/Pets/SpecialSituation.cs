namespace TorleLix.Pets;

/// <summary>Account milestones a pet can need.</summary>
public enum SpecialSituation
{
    None, Aura20, FinishedDungeonPortal, GemMineMax, OsterosDone, ShadowDone, StrongEnoughArena, StrongEnoughFortress,
    StrongEnoughGuild, StrongEnoughPets, TowerDone, Midnight
}
