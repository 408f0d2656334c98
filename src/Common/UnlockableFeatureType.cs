namespace TorleLix.Common;

/// <summary>
/// Feature that the server reports as newly unlocked, by server code.
/// </summary>
public enum UnlockableFeatureType
{
    Pet = 1,
    PetNest = 2
}
