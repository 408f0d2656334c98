/*
 * Decides whether a pet of a given element class and habitat level can be found right now, by
 * pairing each of five classes and levels 1 to 20 with a set of conditions and then testing those
 * conditions against a time and a quest location. GetRequirements builds the condition record for
 * one pet, bound to the account whose progress some conditions read. AreRequirementsMet then runs
 * the individual checks in sequence and stops at the first one that fails. Every condition left at
 * its None default passes, so a record only constrains what it sets. Holiday windows are worked
 * out from the calendar, with Easter computed arithmetically.
 */
using TorleLix.Common;
using System;
using System.Linq;

namespace TorleLix.Pets
{
    /// <summary>
    /// Immutable set of conditions for one pet. Acc is the only required value and supplies the
    /// rank, honor, aura, guild, fortress, dungeon and event state read by the account-based
    /// checks; every other field defaults to None, which places no restriction.
    /// </summary>
    public sealed record PetRequirements(Account Acc, QuestLocation Location = QuestLocation.None, Daytime Daytime = Daytime.None, Weekday Day = Weekday.None,
        EventEffect Evt = EventEffect.None, Season Season = Season.None, SpecialDate Special = SpecialDate.None, SpecialSituation Situation = SpecialSituation.None,
        FindLocation Find = FindLocation.Quest)
    {
        /// <summary>
        /// Returns the conditions for a class and level through nested switch expressions, or null
        /// for any level outside 1 to 20 and for any class other than the five listed, so callers
        /// must handle null. Levels 1 to 14 pair a location with a day or night window and mostly
        /// add a weekday or season. Levels 15 to 19 rely on a holiday, event, achievement or shop
        /// location, and level 20 only fixes a location. For example, Water at level 8 needs
        /// FloodedCaldwell, daytime and a winter month.
        /// </summary>
        public static PetRequirements GetRequirements(Account a, PetClass element, int habitatLevel) => element switch
        {
            PetClass.Water => habitatLevel switch
            {
                1 => new(a, QuestLocation.Magmaron, Daytime.Day),
                2 => new(a, QuestLocation.SkullIsland, Daytime.Day),
                3 => new(a, QuestLocation.EvernightForest, Daytime.Night),
                4 => new(a, QuestLocation.Northrunt, Daytime.Day),
                5 => new(a, QuestLocation.RottenLands, Daytime.Day, Weekday.Monday),
                6 => new(a, QuestLocation.TuskMountain, Daytime.Night, Weekday.Tuesday),
                7 => new(a, QuestLocation.SplitCanyon, Daytime.Day, Weekday.Wednesday),
                8 => new(a, QuestLocation.FloodedCaldwell, Daytime.Day, Season: Season.Winter),
                9 => new(a, QuestLocation.MoldyForest, Daytime.Night, Weekday.Thursday),
                10 => new(a, QuestLocation.SkullIsland, Daytime.Day, Weekday.Friday),
                11 => new(a, QuestLocation.BlackWaterSwamp, Daytime.Day, Weekday.Saturday),
                12 => new(a, QuestLocation.Erogenion, Daytime.Night, Season: Season.Autumn),
                13 => new(a, QuestLocation.SprawlingJungle, Daytime.Day, Season: Season.Summer),
                14 => new(a, QuestLocation.ShadowrockMountain, Daytime.Night, Weekday.Sunday),
                15 => new(a, QuestLocation.SkullIsland, Situation: SpecialSituation.StrongEnoughPets),
                16 => new(a, Find: FindLocation.CharmStore),
                17 => new(a, QuestLocation.SkullIsland, Special: SpecialDate.Birthday),
                18 => new(a, Situation: SpecialSituation.Aura20, Find: FindLocation.Toilet),
                19 => new(a, QuestLocation.BustedLands, Situation: SpecialSituation.OsterosDone),
                20 => new(a, QuestLocation.Nevermoor),
                _ => null
            },
            PetClass.Light => habitatLevel switch
            {
                1 => new(a, QuestLocation.StumbleSteppe, Daytime.Day),
                2 => new(a, QuestLocation.MoldyForest, Daytime.Night),
                3 => new(a, QuestLocation.Erogenion, Daytime.Day),
                4 => new(a, QuestLocation.ShadowrockMountain, Daytime.Day),
                5 => new(a, QuestLocation.SprawlingJungle, Daytime.Night, Season: Season.Spring),
                6 => new(a, QuestLocation.Nevermoor, Daytime.Day, Weekday.Saturday),
                7 => new(a, QuestLocation.SunburnDesert, Daytime.Day, Season: Season.Summer),
                8 => new(a, QuestLocation.FloodedCaldwell, Daytime.Day, Season: Season.Autumn),
                9 => new(a, QuestLocation.SkullIsland, Daytime.Night, Weekday.Monday),
                10 => new(a, QuestLocation.BustedLands, Daytime.Day, Weekday.Tuesday),
                11 => new(a, QuestLocation.TuskMountain, Daytime.Day, Weekday.Sunday),
                12 => new(a, QuestLocation.Northrunt, Daytime.Night, Weekday.Wednesday),
                13 => new(a, QuestLocation.EvernightForest, Daytime.Day, Weekday.Thursday),
                14 => new(a, QuestLocation.BlackWaterSwamp, Daytime.Day, Weekday.Friday),
                15 => new(a, QuestLocation.Erogenion, Situation: SpecialSituation.StrongEnoughGuild),
                16 => new(a, QuestLocation.Northrunt, Season: Season.ChristmasDecember),
                17 => new(a, QuestLocation.SplitCanyon, Special: SpecialDate.FirstOfApril),
                18 => new(a, QuestLocation.Erogenion, Evt: EventEffect.EpicShoppingSpreeExtravaganza),
                19 => new(a, QuestLocation.RottenLands, Situation: SpecialSituation.TowerDone),
                20 => new(a, QuestLocation.PlainsOfOzKorr),
                _ => null
            },
            PetClass.Earth => habitatLevel switch
            {
                1 => new(a, QuestLocation.StumbleSteppe, Daytime.Day),
                2 => new(a, QuestLocation.Gnarogrim, Daytime.Night),
                3 => new(a, QuestLocation.Erogenion, Daytime.Day),
                4 => new(a, QuestLocation.BlackForest, Daytime.Day),
                5 => new(a, QuestLocation.Northrunt, Daytime.Night),
                6 => new(a, QuestLocation.TuskMountain, Daytime.Day, Season: Season.Summer),
                7 => new(a, QuestLocation.BlackWaterSwamp, Daytime.Day, Season: Season.Autumn),
                8 => new(a, QuestLocation.SplitCanyon, Daytime.Day, Season: Season.Winter),
                9 => new(a, QuestLocation.Magmaron, Daytime.Day, Season: Season.Spring),
                10 => new(a, QuestLocation.Nevermoor, Daytime.Night, Weekday.Sunday),
                11 => new(a, QuestLocation.Maerwynn, Daytime.Day, Weekday.Monday),
                12 => new(a, QuestLocation.BustedLands, Daytime.Night, Weekday.Tuesday),
                13 => new(a, QuestLocation.EvernightForest, Daytime.Day, Weekday.Wednesday),
                14 => new(a, QuestLocation.RottenLands, Daytime.Day, Weekday.Thursday),
                15 => new(a, QuestLocation.Maerwynn, Special: SpecialDate.Eastern),
                16 => new(a, QuestLocation.SprawlingJungle, Special: SpecialDate.Pentecost),
                17 => new(a, QuestLocation.PlainsOfOzKorr, Evt: EventEffect.GloriousGoldGalore),
                18 => new(a, QuestLocation.StumbleSteppe, Situation: SpecialSituation.StrongEnoughFortress),
                19 => new(a, Situation: SpecialSituation.GemMineMax, Find: FindLocation.GemMine),
                20 => new(a, QuestLocation.MoldyForest),
                _ => null
            },
            PetClass.Shadow => habitatLevel switch
            {
                1 => new(a, QuestLocation.Nevermoor, Daytime.Day),
                2 => new(a, QuestLocation.Maerwynn, Daytime.Night),
                3 => new(a, QuestLocation.SprawlingJungle, Daytime.Night),
                4 => new(a, QuestLocation.SplitCanyon, Daytime.Night),
                5 => new(a, QuestLocation.BlackForest, Daytime.Night, Weekday.Monday),
                6 => new(a, QuestLocation.BlackWaterSwamp, Daytime.Night, Situation: SpecialSituation.Midnight),
                7 => new(a, QuestLocation.EvernightForest, Daytime.Day, Season: Season.Summer),
                8 => new(a, QuestLocation.SkullIsland, Daytime.Day, Season: Season.Winter),
                9 => new(a, QuestLocation.ShadowrockMountain, Daytime.Night, Weekday.Friday),
                10 => new(a, QuestLocation.MoldyForest, Daytime.Day, Season: Season.Autumn),
                11 => new(a, QuestLocation.FloodedCaldwell, Daytime.Night, Weekday.Monday),
                12 => new(a, QuestLocation.TuskMountain, Daytime.Night, Weekday.Tuesday),
                13 => new(a, QuestLocation.Erogenion, Daytime.Night, Weekday.Wednesday),
                14 => new(a, QuestLocation.StumbleSteppe, Daytime.Day, Weekday.Thursday),
                15 => new(a, QuestLocation.BlackForest, Special: SpecialDate.Halloween),
                16 => new(a, QuestLocation.Gnarogrim, Situation: SpecialSituation.StrongEnoughArena),
                17 => new(a, QuestLocation.BustedLands, Evt: EventEffect.ExceptionalXpEvent),
                18 => new(a, QuestLocation.RottenLands, Special: SpecialDate.Friday13),
                19 => new(a, QuestLocation.PlainsOfOzKorr, Situation: SpecialSituation.ShadowDone),
                20 => new(a, QuestLocation.SunburnDesert),
                _ => null
            },
            PetClass.Fire => habitatLevel switch
            {
                1 => new(a, QuestLocation.Nevermoor, Daytime.Day),
                2 => new(a, QuestLocation.FloodedCaldwell, Daytime.Night),
                3 => new(a, QuestLocation.BlackWaterSwamp, Daytime.Night),
                4 => new(a, QuestLocation.TuskMountain, Daytime.Day),
                5 => new(a, QuestLocation.BustedLands, Daytime.Night, Weekday.Tuesday),
                6 => new(a, QuestLocation.MoldyForest, Daytime.Night, Season: Season.Autumn),
                7 => new(a, QuestLocation.SplitCanyon, Daytime.Day, Weekday.Monday),
                8 => new(a, QuestLocation.SunburnDesert, Daytime.Day, Season: Season.Spring),
                9 => new(a, QuestLocation.PlainsOfOzKorr, Daytime.Day, Season: Season.Winter),
                10 => new(a, QuestLocation.SprawlingJungle, Daytime.Night, Weekday.Wednesday),
                11 => new(a, QuestLocation.StumbleSteppe, Daytime.Day, Weekday.Thursday),
                12 => new(a, QuestLocation.BlackForest, Daytime.Day, Season: Season.Summer),
                13 => new(a, QuestLocation.Magmaron, Daytime.Day, Weekday.Friday),
                14 => new(a, QuestLocation.EvernightForest, Daytime.Night, Weekday.Saturday),
                15 => new(a, Find: FindLocation.WeaponStore),
                16 => new(a, QuestLocation.Maerwynn, Evt: EventEffect.TidyToiletTime),
                17 => new(a, QuestLocation.FloodedCaldwell, Special: SpecialDate.ValentinesDay),
                18 => new(a, QuestLocation.EvernightForest, Special: SpecialDate.SilvesterOrNewYear),
                19 => new(a, QuestLocation.Gnarogrim, Situation: SpecialSituation.FinishedDungeonPortal),
                20 => new(a, QuestLocation.SkullIsland),
                _ => null
            },
            _ => null
        };

        /// <summary>
        /// Evaluates the account-based or clock-based situation, and an unset or unlisted situation
        /// yields true. Midnight passes only while the hour is 0, from 00:00 to 00:59. GemMineMax
        /// needs the gem mine at exactly level 25. The arena check passes at rank 1000 or better,
        /// or with at least 50000 honor.
        /// </summary>
        private bool SituationMet(System.DateTime dT) => Situation switch
        {
            SpecialSituation.Aura20 => HasAura20(),
            SpecialSituation.FinishedDungeonPortal => HasFinishedDungeon(DungeonType.Portal),
            SpecialSituation.GemMineMax => Acc.Fortress.Buildings[FortressBuildingType.GemMine].Level == 25,
            SpecialSituation.OsterosDone => HasFinishedDungeon(DungeonType.Osteros),
            SpecialSituation.ShadowDone => HadFinishedShadowDungeons(),
            SpecialSituation.StrongEnoughArena => Acc.Rank <= 1000 || Acc.Honor >= 50000,
            SpecialSituation.StrongEnoughFortress => HasPlayerStrongEnoughFortress(),
            SpecialSituation.StrongEnoughGuild => IsGuildStrongEnough(),
            SpecialSituation.StrongEnoughPets => HasPlayerStrongEnoughPets(),
            SpecialSituation.TowerDone => HasFinishedDungeon(DungeonType.Tower),
            SpecialSituation.Midnight => dT.Hour < 1,
            _ => true
        };

        /// <summary>
        /// Checks the named calendar day against dT's month and day; Easter, Pentecost and the
        /// birthday weekend come from the helpers below, and anything else passes.
        /// SilvesterOrNewYear spans two days, the last day of one year and the first of the next.
        /// </summary>
        private bool DateMet(System.DateTime dT) => Special switch
        {
            SpecialDate.Eastern => IsEaster(dT),
            SpecialDate.FirstOfApril => dT.Month == 4 && dT.Day == 1,
            SpecialDate.Friday13 => dT.DayOfWeek == System.DayOfWeek.Friday && dT.Day == 13,
            SpecialDate.Halloween => dT.Month == 10 && dT.Day == 31,
            SpecialDate.Pentecost => IsPentecost(dT),
            SpecialDate.SilvesterOrNewYear => (dT.Month == 1 && dT.Day == 1) || (dT.Month == 12 && dT.Day == 31),
            SpecialDate.ValentinesDay => dT.Day == 14 && dT.Month == 2,
            SpecialDate.Birthday => IsBirthdayEvent(dT),
            _ => true
        };

        /// <summary>
        /// True on the weekend that follows the 21st of June, counted for the year of the current
        /// clock.
        /// </summary>
        public static bool IsBirthdayEvent(System.DateTime dT)
        {
            // The anchor's year comes from DateTime.Now, not from dT.
            var birthday = new System.DateTime(System.DateTime.Now.Year, 6, 21);
            // DayOfWeek counts Sunday as 0 and Saturday as 6, so adding 6 minus it lands on the
            // Saturday on or after the anchor. If the anchor is a Wednesday (3), three days are
            // added; if it already is a Saturday, none are.
            var target = birthday.AddDays(6 - (int)birthday.DayOfWeek);
            // Matches that Saturday and the Sunday after it, comparing only dates so the time of
            // day is ignored.
            return dT.Date == target.Date || dT.Date == target.AddDays(1).Date;
        }

        /// <summary>
        /// True from the Friday two days before Easter Sunday through the Monday after it, around
        /// Easter of the current clock's year.
        /// </summary>
        public static bool IsEaster(System.DateTime dT)
        {
            var easter = GetEasterSunday(System.DateTime.Now.Year);
            // Both sides are reduced to midnight, so the difference is a whole number of days,
            // negative before Easter.
            var diff = (dT.Date - easter.Date).TotalDays;
            // The inclusive range from -2 to 1 gives a four-day window.
            return diff is >= -2 and <= 1;
        }

        /// <summary>
        /// Pentecost Sunday lies 49 days after Easter Sunday, and the window covers the day before
        /// it, the Sunday itself and the day after.
        /// </summary>
        public static bool IsPentecost(System.DateTime dT)
        {
            System.DateTime pentecost;
            // Whole-day difference between dT and Pentecost Sunday, computed the same way as in
            // IsEaster.
            var diff = (dT.Date - (pentecost = GetEasterSunday(System.DateTime.Now.Year).AddDays(49)).Date).TotalDays;
            return diff is >= -1 and <= 1;
        }

        /// <summary>
        /// Computes the Gregorian Easter Sunday of a year using only integer arithmetic, where each
        /// division truncates.
        /// </summary>
        private static System.DateTime GetEasterSunday(int year)
        {
            // a is the year's place in the 19-year lunar cycle and b its century. c and d place
            // the paschal full moon d days after the 21st of March. Subtracting the weekday term
            // from d + 28 picks the Sunday 1 to 7 days after that full moon, so e is that Sunday
            // counted as a day of March.
            int a = year % 19,
                b = year / 100,
                c = (b - b / 4 - (8 * b + 13) / 25 + 19 * a + 15) % 30,
                d = c - (c / 28) * (1 - (c / 28) * (29 / (c + 1)) * ((21 - a) / 11)),
                e = d - (year + year / 4 + d + 2 - b + b / 4) % 7 + 28,
                f = 3;
            // Day counts beyond 31 roll into April: an e of 51 becomes the 20th of April, while 31
            // stays the 31st of March.
            if (e > 31)
            {
                f++;
                e -= 31;
            }
            // f is 3 or 4, matching DateTime's month numbering where March is 3.
            return new System.DateTime(year, f, e);
        }

        /// <summary>
        /// Uses meteorological seasons by whole months. December satisfies both Winter and
        /// ChristmasDecember, and an unset season passes.
        /// </summary>
        private bool SeasonMet(System.DateTime dT) => Season switch
        {
            Season.ChristmasDecember => dT.Month == 12,
            Season.Autumn => dT.Month is 9 or 10 or 11,
            Season.Summer => dT.Month is 6 or 7 or 8,
            Season.Spring => dT.Month is 3 or 4 or 5,
            Season.Winter => dT.Month is 1 or 2 or 12,
            _ => true
        };

        /// <summary>
        /// Compares the numeric values, so it holds only while Weekday's members share DayOfWeek's
        /// numbering, with Sunday as 0 and Saturday as 6.
        /// </summary>
        private bool WeekDayMet(System.DateTime dT) => Day == Weekday.None || (int)dT.DayOfWeek == (int)Day;

        /// <summary>
        /// Day covers hours 6 to 17, that is 06:00 to 17:59. Night covers the other twelve hours,
        /// wrapping past midnight, so every hour falls in exactly one of the two.
        /// </summary>
        private bool DayTimeMet(System.DateTime dT) => Daytime switch
        {
            Daytime.Day => dT.Hour is >= 6 and <= 17,
            Daytime.Night => dT.Hour is >= 18 or <= 5,
            _ => true
        };

        /// <summary>
        /// None means any location. For example, Water level 16 has no location set and passes for
        /// whatever loc is given.
        /// </summary>
        private bool LocationMet(QuestLocation loc) => Location == QuestLocation.None || Location == loc;

        /// <summary>
        /// Applies the checks in this order and returns false at the first failure. Later checks,
        /// including the account lookups in SituationMet, run only after all earlier ones passed.
        /// </summary>
        public bool AreRequirementsMet(System.DateTime dT, QuestLocation loc)
        {
            if (!LocationMet(loc)) return false;
            if (!DayTimeMet(dT)) return false;
            // A set event must be among the account's active event effects; HasFlag with a single
            // flag tests only that bit.
            if (Evt != EventEffect.None && !Acc.EventEffects.HasFlag(Evt)) return false;
            if (!WeekDayMet(dT)) return false;
            if (!SeasonMet(dT)) return false;
            if (!DateMet(dT)) return false;
            if (!SituationMet(dT)) return false;
            return true;
        }

        /// <summary>
        /// The condition fails without a guild. Otherwise, a rank of 100 or better or at least 2500
        /// honor suffices. The pet and fortress checks below use the same rank threshold, with 4000
        /// and 2500 honor.
        /// </summary>
        private bool IsGuildStrongEnough() => Acc.Guild is not null && (Acc.Guild.Rank <= 100 || (Acc.Guild.Honor >= 2500));

        private bool HasPlayerStrongEnoughPets() => Acc.PetCollection.Rank <= 100 || (Acc.PetCollection.Honor >= 4000);

        private bool HasPlayerStrongEnoughFortress() => Acc.Fortress.Rank <= 100 || (Acc.Fortress.Honor >= 2500);

        private bool HasAura20() => Acc.Aura >= 20;

        /// <summary>
        /// A null entry from the collection becomes null through ?. and is not equal to true, so it
        /// counts as not completed.
        /// </summary>
        private bool HasFinishedDungeon(DungeonType dt) => Acc.DungeonCollection[dt]?.Completed == true;

        /// <summary>
        /// Each of the thirteen listed shadow dungeons must be completed; All stops at the first
        /// unfinished one.
        /// </summary>
        private bool HadFinishedShadowDungeons() => new[] {
            DungeonType.Shadow_Black_Skull_Fortress, DungeonType.Shadow_Circus_of_Horror, DungeonType.Shadow_Cutthroat_Grotto,
            DungeonType.Shadow_Desecrated_Catacombs, DungeonType.Shadow_Emerald_Scale_Altar, DungeonType.Shadow_Frost_Blood_Temple,
            DungeonType.Shadow_Hell, DungeonType.Shadow_Magma_Stream, DungeonType.Shadow_Mines_of_Gloria, DungeonType.Shadow_Pyramids_of_Madness,
            DungeonType.Shadow_Ruins_of_Gnark, DungeonType.Shadow_The_13th_Floor, DungeonType.Shadow_Toxic_Tree
        }.All(HasFinishedDungeon);
    }
}
