/*
 * Holds the daily and event task lists and parses reward chests from a string of numbers.
 * parseRewards reads up to three chests one after another and stops early when fewer than three
 * numbers remain.
 */
using System.Collections.Generic;

namespace TorleLix.Common
{
    public class Tasks
    {
        public static List<RewardChest> parseRewards(string rewards)
        {
            var list = SFTools.MakeLongList(rewards);
            int position = 0;
            List<RewardChest> rewardsChest = new List<RewardChest>();
            for (int i = 0; i < 3; i++)
            {
                if (list.Length < position + 3)
                    break;
                // Each chest is built from the rest of the list, starting at the current position.
                Span<long> parts = list.AsSpan(position..);
                RewardChest chest = new RewardChest(parts);

                // A chest uses 3 numbers plus 2 per reward. A chest with 2 rewards moves the
                // position 7 numbers forward.
                int pos = 3 + chest.Rewards.Count * 2;
                position += pos;
                rewardsChest.Add(chest);
            }

            return rewardsChest;
        }

        public DailyTasks Daily { get; set; } = new DailyTasks();

        public EventTasks Events { get; set; } = new EventTasks();

    }

    public class DailyTasks
    {
        public List<GameTask> Tasks { get; set; } = new List<GameTask>();

        public List<RewardChest> Rewards { get; set; } = new List<RewardChest>();
    }
}
