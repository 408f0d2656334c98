namespace TorleLix.Common;

/// <summary>
/// Kind of a daily or event task by server code; kinds without a name here read as Unknown.
/// </summary>
public enum TaskType
{
    Unknown = 0
}
