namespace TorleLix.Common;

/// <summary>
/// Effect of a gem of fate by server code; codes without a name here are left out.
/// </summary>
public enum GemOfFateEffect
{
    None = 0
}
