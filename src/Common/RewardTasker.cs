/*
 * Runs the account's periodic reward chores: spinning the wheel of fortune, a timed December
 * achievement, reward mail, the advent calendar, and daily and event task rewards. Most methods
 * first check a Settings switch, then their own preconditions. Each sends game commands through
 * the account and reports through the Tasker's Info, Warn and Error logging. The methods are
 * independent and can be called in any order; the only state kept between calls is the retry time
 * for reward mail. Several methods pause with random sleeps, and the achievement routine can block
 * its caller for minutes.
 */
using System;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common
{
    public sealed class RewardTasker(Account acc) : Tasker(acc, LogSource.Rewards)
    {
        /// <summary>
        /// Earliest time OpenRewardMail may try again. Its default minimum value lets the first
        /// call proceed, and a failure pushes it 30 to 35 minutes past the start of that call.
        /// </summary>
        private DateTime MailRewardsNextCheck;
        /// <summary>
        /// The account given to the primary constructor, used for every state lookup and command in
        /// this class.
        /// </summary>
        private Account alp = acc;

        public void SpinWheelOfFortune()
        {
            if (!Settings.LuckyTurn)
                return;

            // Refreshes the wheel state first so the daily count below is current. Only a non-null
            // error response stops here; a null result lets the spin continue.
            var res = alp.WheelOfFortune.EnterIfOutdated();
            if (res != null && res.IsError)
                return;

            // Daily cap: with MaxLuckyTurnsPerDay set to 3, a spin is skipped once LuckyTurnsToday
            // reaches 3.
            if (alp.WheelOfFortune.LuckyTurnsToday >= Settings.MaxLuckyTurnsPerDay)
                return;

            if (alp.WheelOfFortune.LuckyTurnPossible(false))
                alp.WheelOfFortune.LuckyTurn();
        }

        public void GetStNicholasAchievement()
        {
            // True from 23:51 to 23:59 on day 5 and from 00:00 to 00:04 on day 6. The month is
            // checked separately below, so this looks only at day, hour and minute.
            bool isAchievementTime(DateTime time)
            {
                switch (time.Day)
                {
                    case 5:
                        return time.Hour == 23 && time.Minute > 50;
                    case 6:
                        return time.Hour == 0 && time.Minute < 5;
                    default:
                        return false;
                }
            }

            if (alp.Achievements[AchievementType.StNicholas].Achieved)
                return;

            var current = alp.Server.CurrentTime;
            if (current.Month != 12)
                return;

            if (!isAchievementTime(current))
                return;

            // There is nothing to take off without shoes, and the bag needs a free slot to receive
            // them.
            if (alp.Equipment[ItemType.Shoes] == null)
                return;

            if (alp.Bag.FreeSlot is not BagPosition free)
                return;

            // Moves the shoes into the free bag slot. This method does not put them back.
            var error = alp.Send(new PushToInventoryCommand(4, free, 1)).Error;
            if (error != null)
            {
                Warn($"Could not unequip shoes for st. nicholas achievement: {error}");
                return;
            }

            Info(Resources.LogNicholasAchievement);
            Info("This account may be unresponsive for the next few minutes");

            // Blocks the caller until the window has passed, polling the server clock every 30 to
            // 90 seconds. The account therefore stays without shoes for the rest of the window.
            while (isAchievementTime(current))
            {
                SFTools.SleepRandomSeconds(30, 90);
                current = alp.Server.CurrentTime;
            }
        }

        public void OpenRewardMail()
        {
            // Captured once, so the expiry filter and any retry time are measured from the same
            // moment.
            var now = DateTime.Now;
            if (!Settings.OpenRewardMail)
                return;

            if (MailRewardsNextCheck > now)
                return;

            // Only unclaimed mails that are still claimable are taken. ToList fixes the set before
            // any commands are sent.
            foreach (var mail in alp.Mailbox.AllRewardMails.Where(a => a.Status != ClaimableStatus.Claimed && a.ClaimableUntil > now).ToList())
            {
                // A full bag ends the whole pass and sets the retry time, leaving the remaining
                // mails for a later call.
                if (alp.Bag.MakeFreeSlot() == null)
                {
                    Warn("Could not collect mail reward: No inventory slot");
                    Warn(string.Format(Resources.TryAgainIn, 30));
                    MailRewardsNextCheck = now.AddMinutesRandom(30, 35);
                    return;
                }

                Response res = alp.Send(new OpenRewardsMail(mail.MsgId));
                // A failed open also sets the retry time. Unlike the full-bag case, the loop goes
                // on to the remaining mails.
                if (res.IsError)
                {
                    Warn($"Could not collect reward mail: {res.ErrorString}");
                    Warn(string.Format(Resources.TryAgainIn, 30));
                    MailRewardsNextCheck = now.AddMinutesRandom(30, 35);
                }
                else
                    Info($"Collected a {mail.Typ} mail");

                SFTools.SleepRandomSeconds(1, 2);
            }
        }

        public void CollectAdventCalendar()
        {
            if (!Settings.CollectAdventCalendar)
                return;

            // A non-null AdventReward marks a pending reward. It is cleared only after a
            // successful send, so a failure is retried on the next call.
            if (alp.AdventReward is not Reward reward)
                return;

            Response res = alp.Send(new CollectAdventCalendarCommand());
            if (res.IsError)
            {
                Warn($"Could not collect the advent calendar: {res.ErrorString}");
                return;
            }
            Info($"Collected {reward.Amount} {reward.Type} from the advent calendar");
            alp.AdventReward = null;

        }

        public void CollectTaskRewards()
        {
            if (!Settings.OpenTaskRewards)
                return;

            // Points earned are the summed PointReward of tasks whose Current has reached Target.
            // For example, finished tasks worth 10 and 20 give 30, which unlocks unopened rewards
            // needing 10 and 30 but not one needing 60.
            var dailyPoints = alp.Tasks.Daily.Tasks.Where(a => a.Current >= a.Target).Sum(a => a.PointReward);
            // The index paired here is the reward's position in the Rewards list, and that
            // position is what the collect command receives.
            var dailyToOpen = alp.Tasks.Daily.Rewards.Select((reward, index) => (index, reward))
                                .Where(a => a.reward.RequiredPoints <= dailyPoints && !a.reward.Opened)
                                .ToList();

            foreach (var (index, _) in dailyToOpen)
            {
                Response res = alp.Send(new CollectDailyQuestReward(index));
                if (res.IsError)
                {
                    Error("Could not collect daily task reward: " + res.ErrorString);
                    // The first failure ends the method, so event rewards are also left for the
                    // next call.
                    return;
                }
                Info("Collected daily task reward");
                SFTools.SleepRandomSeconds(1, 2);
            }

            // Same calculation for event tasks, whose rewards are collected with their own
            // command.
            var eventPoints = alp.Tasks.Events.Tasks.Where(a => a.Current >= a.Target).Sum(a => a.PointReward);
            var eventToOpen = alp.Tasks.Events.Rewards.Select((reward, index) => (index, reward))
                                .Where(a => a.reward.RequiredPoints <= eventPoints && !a.reward.Opened)
                                .ToList();
            foreach (var (index, _) in eventToOpen)
            {
                Response res = alp.Send(new CollectEventTaskReward(index));
                if (res.IsError)
                {
                    Error("Could not collect event task reward: " + res.ErrorString);
                    return;
                }
                Info("Collected event task reward");
                SFTools.SleepRandomSeconds(1, 2);
            }

        }
    }
}
