/*
 * Turns a finished fight, made of its reward, its rounds of life values and the account, into log
 * entries for arena, dungeon, pet hydra, guild portal, quest, hellevator and guild fights. Each
 * entry goes to the account's log under a source picked per kind. The arena, dungeon and hydra
 * logs read the first and last rounds, so they fail on an empty Rounds array. LogDungeon
 * overwrites the foe name and health in every round before building its text, so it and any later
 * reads see the dungeon's previous monster. LogQuestEnd also sends a scrapbook poll command once
 * its entries are written.
 */
using TorleLix.Common;
using System.Numerics;
using System.Runtime.Serialization;
using System.Text;

namespace TorleLix.Common
{
    public sealed record FightResponse(BattleReward Reward, FightRound[] Rounds, Account Acc)
    {
        /// <summary>
        /// Writes two separate entries: the stats string first, then one entry with both start
        /// lives from the first round and the round count plus both final lives from the last
        /// round.
        /// </summary>
        public void LogArena()
        {
            Acc.Log.Info(GetStatsString(), LogSource.Arena);
            StringBuilder logentry = new();
            logentry.AppendLine(string.Format(Properties.Resources.ArenaFightBegin, Rounds[0].YourStartLife.Pretty(), Rounds[0].FoeStartLife.Pretty()));
            logentry.AppendLine(string.Format(Properties.Resources.ArenaFightEnd, Rounds.Length, Rounds.Last().YourNewLife.Pretty(), Rounds.Last().FoeNewLife.Pretty()));
            Acc.Log.Info(logentry.ToString(), LogSource.Arena);
        }

        public void LogDungeon(Dungeon dungeon)
        {
            // The room number depends on the outcome. For example, with Progress 5 a win logs room
            // 4 and a loss logs room 5, each next to Progress itself.
            int roomcount = (Reward.Won) ? dungeon.Progress - 1 : dungeon.Progress;
            Monster? monster = dungeon.PreviousMonster;
            if (monster != null)
            {
                // We need to overwrite the standard data the FightThing initialises with with the correct monster
                // this also means all logs after this overrides need to be moved below
                foreach (var r in Rounds)
                {
                    r.FoeName = monster.Name;
                    r.FoeHealth = monster.Health;
                }
            }

            StringBuilder logentry = new();
            // A win that leaves the dungeon completed logs only the completed line, with no room
            // numbers.
            if (Reward.Won && dungeon.Completed)
            {
                logentry.AppendLine(string.Format(Properties.Resources.DungeonCompleted, dungeon.Type.ToLocalizedString()));
            }
            else
            {
                logentry.AppendLine(string.Format(Reward.Won ? Properties.Resources.DungeonErfolg : Properties.Resources.DungeonNiederlage, dungeon.Type.ToLocalizedString(), roomcount, dungeon.Progress));
            }

            string name = "";
            // A header with both names and start lives is written whenever YourName differs from
            // the previous round's, and a life line follows for every round. Because name starts
            // empty, the first round gets a header unless its own name is empty.
            foreach (var round in Rounds)
            {
                if (name != round.YourName)
                {
                    name = round.YourName;
                    logentry.AppendLine(round.YourName + " (" + round.YourStartLife.Pretty() + ") <=> " + round.FoeName + " (" + round.FoeStartLife.Pretty() + ")");
                }
                logentry.AppendLine($"{round.YourNewLife.Pretty()} <=> {round.FoeNewLife.Pretty()}");
            }

            // Prozentwert
            var lastround = Rounds.Last();
            // The percentage is left out when the foe's life went below zero or FoeHealth is zero,
            // which also keeps the division from dividing by zero. For example, 1500 left of 6000
            // gives 25%.
            if (lastround.FoeNewLife < 0 || lastround.FoeHealth == 0)
            {
                logentry.AppendLine(Properties.Resources.Restleben + ": " + lastround.YourNewLife.Pretty() + " <=> " + lastround.FoeNewLife.Pretty());
            }
            else
            {
                var percentRemaining = ((double)lastround.FoeNewLife / (double)lastround.FoeHealth * 100);
                percentRemaining = Math.Round(percentRemaining, 2);
                logentry.AppendLine(Properties.Resources.Restleben + ": " + lastround.YourNewLife.Pretty() + " <=> " + lastround.FoeNewLife.Pretty() + " (" + percentRemaining + "%)");
            }


            // Portal and Aberrations dungeons log under the Portal source, and every other type
            // logs under Dungeon.
            Acc.Log.Info(logentry.ToString(),
                dungeon.Type switch
                {
                    DungeonType.Portal or DungeonType.Aberrations => LogSource.Portal,
                    _ => LogSource.Dungeon
                });
        }

        /// <summary>
        /// Formats the first round's foe name with the reward's localized result, then puts the
        /// standard reward text on the next line.
        /// </summary>
        public string GetStatsString()
        {
            string statsTxt = string.Format(Properties.Resources.Arenaattack, Rounds[0].FoeName, Reward.LocalizedResultString);
            string rewards = Reward.GetStandardRewardLogString(false);
            return statsTxt + "\n" + rewards;
        }

        public void LogPetHydra()
        {
            // Damage is the first round's foe start life minus the last round's foe life. For
            // example, 9000 then 6000 logs 3000 damage.
            Acc.Log.Info(string.Format(Properties.Resources.HydraAttackResponse,
                                       Rounds[0].FoeStartLife,
                                       Rounds[0].FoeStartLife - Rounds.Last().FoeNewLife,
                                       Rounds.Last().FoeNewLife),
                         LogSource.Guild);
        }

        public void LogGuildPortal()
        {
            var monster = Acc.Guild?.Portal.CurrentMonster;
            if (monster == null)
                return;
            // The position is one-based. A monster missing from the list gives 0. On a win the
            // first number logged is one below the position.
            int count = GuildPortal.Monster.IndexOf(monster) + 1;
            // For example, a monster at index 2 gives a count of 3, so a win logs 2 and 3 and a
            // loss logs 3 and 3.
            int before = Reward.Won ? count - 1 : count;
            string fightLog = Reward.Won ? Properties.Resources.PortalErfolg : Properties.Resources.PortalNiederlage;
            Acc.Log.Info(string.Format(fightLog, before, count), LogSource.Guild);
        }

        public void LogQuestEnd()
        {
            string foundItemString = GetFoundItemString();
            // The quest line always carries MushChange, and a separate Mushrooms entry is added
            // only when it is above zero.
            Acc.Log.Info(string.Format(Properties.Resources.LogQuestDone, Reward.LocalizedResultString, Reward.MushChange, foundItemString), LogSource.Tavern); //no underscores
            if (Reward.MushChange > 0)
                Acc.Log.Info(string.Format(Properties.Resources.PilzeGefunden, Reward.MushChange), LogSource.Mushrooms);
            Acc.Send(new PollScrapbookCommand());
        }
        private string GetFoundItemString()
        {
            var item = Reward.WonItem;

            // The cast relies on WonItem being an Item, and this function is only called after the
            // null check below.
            double profit() => (item as Item)!.getCurrentMaxProfit(Acc);

            //not found item or item not found?
            if (item == null)
                return "";

            // An item whose Stinks is false gets no appendix. Other items are formatted only when
            // they are a PetItem, and anything else returns an empty string.
            if (!item.Stinks) //item is equipment
                return string.Format(Properties.Resources.LogQuestItemFound, profit().Pretty(), "");

            // We know it's a pet item
            if (Reward.WonItem is PetItem p)
            {
                string appendix;
                if (p.IsEgg)
                    appendix = Properties.Resources.PetEgg;
                else if (p.IsNest)
                    appendix = Properties.Resources.PetNest;
                else if (p.IsFood)
                    appendix = Properties.Resources.PetFruit;
                else
                    appendix = "";

                return string.Format(Properties.Resources.LogQuestItemFound, profit().Pretty(), " (" + appendix + ")");
            }

            // We should never reach this code
            return "";
        }

        public void LogHellevatorFight(long floor)
        {
            // For example, a win on floor 10 logs 9, and a loss on floor 10 logs 10.
            long roomcount = (Reward.Won) ? floor-1 : floor;

            Acc.Log.Info(string.Format(Properties.Resources.HellevatorFightResult, roomcount, Reward.LocalizedResultString),
                LogSource.Hellevator);
        }

        public string GuildFightInfo(Guild otherGuild, string? petStats)
        {
            // Returns an empty string when there are at most one round or no pet stats. It does
            // the same below when the account has no guild.
            if ((Rounds?.Length <= 1) || petStats == null)
                return "";

            var gld = Acc.Guild;
            if (gld == null)
                return "";

            gld.UpdateGuild(null);
            otherGuild.UpdateGuild(null);

            // petStats must give at least seven numbers. An entry 0 equal to 1 picks the winning
            // text, and the absolute value of entry 6 is the leftover member count put into the
            // message.
            int[] pets = [.. SFTools.MakeList(petStats).Select(value => SFTools.ConvertToInt32(value, 0, false))];
            var petsAttackedLess = pets[0] == 1;
            var memberLeftOver = pets[6];

            // Names are compared ignoring case, both here and in the Contains check against guild
            // members.
            HashSet<string> fightingMembers = Rounds.Select(r => r.YourName).Distinct(StringComparer.OrdinalIgnoreCase).ToHashSet(StringComparer.OrdinalIgnoreCase);

            string wl = petsAttackedLess ? Properties.Resources.GildeGewinnt : Properties.Resources.GildeVerliert;
            // Lists members who are not merely invited and whose name never appears as YourName in
            // a round. Each name is padded with spaces and joined by a slash, so A and B give " A
            // / B ".
            string not_attacked = gld.Member.Where(m => m.GuildRank != GuildRank.Invited && !fightingMembers.Contains(m.Name)).Select(m => " " + m.Name + " ").Join('/');
            string msg = string.Format(wl, otherGuild, Math.Abs(memberLeftOver));

            // The refusal line is added after a blank line only when at least one member did not
            // fight.
            if (not_attacked.Length > 0)
            {
                msg += "\n\n";
                msg += string.Format(Properties.Resources.Kampfverweigerer, not_attacked);
            }
            return msg;
        }
    }

    /// <summary>
    /// Holds one round with the same four values for each side. LogDungeon uses FoeHealth as the
    /// full value for the remaining-life percentage and compares it with FoeNewLife from the last
    /// round.
    /// </summary>
    public class FightRound : BaseClass
    {
        public FightRound() : base("FightRound") { }
        public FightRound(long yourHealth, string yourName, long yourStartLife, long yourNewLife, long foeHealth, string foeName, long foeStartLife, long foeNewLife, DamageType foeDamage, DamageType yourDamage)
            : base("FightRound")
        {
            YourHealth = yourHealth;
            YourName = yourName;
            YourStartLife = yourStartLife;
            YourNewLife = yourNewLife;
            FoeHealth = foeHealth;
            FoeName = foeName;
            FoeStartLife = foeStartLife;
            FoeNewLife = foeNewLife;
            FoeDamage = foeDamage;
            YourDamage = yourDamage;
        }
        /// <summary>
        /// we (yours), we are the challengers, we are your soldier
        /// </summary>
        public long YourHealth { get; set; }
        public string YourName { get; set; }
        public long YourStartLife { get; set; }
        public long YourNewLife { get; set; }
        /// <summary>
        /// who we fight (foe)
        /// </summary>
        public long FoeHealth { get; set; }
        public string FoeName { get; set; }
        public long FoeStartLife { get; set; }
        public long FoeNewLife { get; set; }
        public DamageType FoeDamage { get; set; }
        public DamageType YourDamage { get; set; }
    }

    /// <summary>
    /// Exception type with the standard constructors, including the serialization one, each passing
    /// its arguments to Exception.
    /// </summary>
    public class FightSimException : Exception
    {
        public FightSimException() : base() { }
        public FightSimException(string message) : base(message) { }
        public FightSimException(string message, Exception innerException) : base(message, innerException) { }
        protected FightSimException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
