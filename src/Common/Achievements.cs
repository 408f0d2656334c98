using System;
using System.Linq;

namespace TorleLix.Common;

public sealed class Achievements(Account acc) : GameElement("Achievements", acc, LogSource.Account)
{
    public EnumMap<AchievementType, Achievement> AchievementList { get; } = [];

    public int TotalCount => AchievementList.Length;

    public int OwnedCount => AchievementList.Count(a => a.Item2.Achieved);

    public Achievement this[AchievementType key]
    {
        get => AchievementList[key];
        set => AchievementList[key] = value;
    }

    /// <summary>
    /// Expects a string in the form
    /// achieved(a1)/achieved(a2)/.../progress(p1)/progress(p2)/.../(optional trailing '/' which is stripped automatically)
    /// The first half holds the achieved flags (1 if the achievement is achieved), the second half the respective progress values.
    /// </summary>
    public void Update(string achievements)
    {
        achievements = achievements.TrimEnd('/');

        int[] nums = achievements.MakeIntList();
        // Flags and progress pair by position: for "1/0/5/3", half is 2, so type 0 is achieved
        // with progress 5 and type 1 is not, with progress 3.
        int half = nums.Length / 2;
        // Odd length leaves the list unchanged.
        if (nums.Length % 2 != 0)
        {
            Warn($"Achievement data has the wrong length: {nums.Length}");
            return;
        }
        for (var i = 0; i < half; i++)
        {
            var type = (AchievementType)i;
            // Stops at the first index with no enum member, so later values are ignored.
            if(!Enum.IsDefined(type)) break;
            var ach = new Achievement
            {
                Achieved = nums[i] == 1,
                Progress = nums[i + half]
            };
            AchievementList[type] = ach;
        }
    }
}
