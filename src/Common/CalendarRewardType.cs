namespace TorleLix.Common;

/// <summary>
/// Reward of a calendar day by server code; kinds without a name here read as Unknown.
/// </summary>
public enum CalendarRewardType
{
    Unknown = 0
}
