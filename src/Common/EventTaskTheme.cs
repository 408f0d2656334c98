namespace TorleLix.Common;

/// <summary>
/// Theme of the task event by server code; themes without a name here read as Unknown.
/// </summary>
public enum EventTaskTheme
{
    Unknown = 0
}
