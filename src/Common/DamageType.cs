namespace TorleLix.Common;

/// <summary>
/// Kind of a hit in a fight record; codes the program does not know read as None.
/// </summary>
public enum DamageType
{
    None = 0
}
