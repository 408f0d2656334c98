namespace TorleLix.Common;

/// <summary>
/// Achievements by their position in the "achievement" value, which must run from 0 without gaps.
/// </summary>
public enum AchievementType
{
    StNicholas = 0
}
