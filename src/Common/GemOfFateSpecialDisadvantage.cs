namespace TorleLix.Common;

/// <summary>
/// Special drawback of a gem of fate by server code; codes without a name here are left out.
/// </summary>
public enum GemOfFateSpecialDisadvantage
{
    None = 0
}
