namespace TorleLix.Common;

/// <summary>
/// State of one achievement. A value type, so an achievement not yet reported reads as not achieved.
/// </summary>
public struct Achievement
{
    public bool Achieved { get; set; }
    public int Progress { get; set; }
}
