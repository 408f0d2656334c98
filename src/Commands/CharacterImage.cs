/*
 * Turns a list of numeric strings into a character's portrait settings (race, gender, class and
 * face parts), then builds image file names from them. The constructor decodes fixed positions of
 * the list, some of which pack two values into one number. BuildImage joins a race and gender
 * prefix from GetCharPrefix with a per-layer name from GetCharSuffix and hands the ten names to a
 * caller-supplied merger, storing its result in Image. Update copies changed fields from a newer
 * instance and clears Image, so BuildImage must run again before the picture matches.
 */
using System;
using System.Collections.Generic;
using TorleLix.Common;

namespace TorleLix.Commands
{
    public class CharacterImage
    {
        /// <summary>
        /// Positions in the constructor's data list; the list needs at least SG_CLASS + 1 entries,
        /// or the indexing throws.
        /// </summary>
        public const int SG_FACE = 17;
        public const int SG_RACE = 27;
        public const int SG_GENDER = 28;
        public const int SG_CLASS = 29;

        /// <summary>
        /// Each entry is parsed with int.Parse or Convert, so a non-numeric entry throws instead of
        /// yielding a default.
        /// </summary>
        public CharacterImage(List<string> data)
        {
            Race = (RaceType)SFTools.LowerBits(data[SG_RACE]);
            // The gender entry is written in binary and left-padded to 32 digits, so character 31
            // is its lowest bit; for example 1 gives 31 zeros then "1", so Male is true, while 2
            // ends in "0", so Male is false.
            var genderTag = Convert.ToString(Convert.ToInt64(data[SG_GENDER]), 2);

            while (genderTag.Length < 32)
            {
                genderTag = "0" + genderTag;
            }


            Male = genderTag.Substring(31, 1) == "1";
            Class = (ClassType)SFTools.LowerBits(data[SG_CLASS]);


            // Entry 18 packs two values: 305 gives HairColor 3 and Hair 5.
            HairColor = int.Parse(data[18]) / 100;
            Hair = int.Parse(data[18]) % 100;
            Mouth = int.Parse(data[SG_FACE]);
            Brows = int.Parse(data[19]) % 100;
            Eyes = int.Parse(data[20]);
            Beard = int.Parse(data[21]) % 100;
            Nose = int.Parse(data[22]);
            Ears = int.Parse(data[23]);
            Special = int.Parse(data[24]);

            // Entry 25 packs horn color in the hundreds: 412 gives Special2 12 and HornColor 4,
            // while 12 leaves HornColor at 0, which GetCharSuffix treats as having no color
            // segment.
            Special2 = int.Parse(data[25]) % 100;

            if (int.Parse(data[25]) >= 100)
            {
                HornColor = int.Parse(data[25]) / 100;
            }

            SpecialPortrait = int.Parse(data[26]);

            // Male demons take their hair layer from Special2, so both the hair and special2
            // layers use that number.
            if (Race == RaceType.Demon && Male)
            {
                Hair = Special2;
            }
        }

        public RaceType Race { get; private set; }
        public bool Male { get; private set; }
        public ClassType Class { get; private set; }
        public int Mouth { get; private set; }
        public int Beard { get; private set; }
        public int Nose { get; private set; }
        public int Eyes { get; private set; }
        public int Brows { get; private set; }
        public int Ears { get; private set; }
        public int Hair { get; private set; }
        public int Special { get; private set; }
        public int Special2 { get; private set; }
        public int SpecialPortrait { get; private set; }
        public int HairColor { get; private set; }
        public int HornColor { get; private set; }

        public System.Drawing.Image Image { get; private set; }

        /// <summary>
        /// Builds one file name per layer, indexes 0 to 9, in that fixed order, and passes them
        /// with two 300 arguments to merger; Image stays null until this runs.
        /// </summary>
        public void BuildImage(Func<string[], int, int, System.Drawing.Image> merger)
        {
            string charPrefix = GetCharPrefix();

            List<string> characterImages =
            [
                charPrefix + GetCharSuffix(0, (int)Class),
                charPrefix + GetCharSuffix(1, Mouth),
                charPrefix + GetCharSuffix(2, Beard, HairColor),
                charPrefix + GetCharSuffix(3, Nose),
                charPrefix + GetCharSuffix(4, Eyes),
                charPrefix + GetCharSuffix(5, Brows, HairColor),
                charPrefix + GetCharSuffix(6, Ears),
                charPrefix + GetCharSuffix(7, Hair, HairColor),
                charPrefix + GetCharSuffix(8, Special),
                charPrefix + GetCharSuffix(9, Special2, HornColor)
            ];

            Image = merger(characterImages.ToArray(), 300, 300);
        }

        /// <summary>
        /// Returns a layer file name without the race prefix, chosen by itemIndex; an index outside
        /// 0 to 9, or a class value outside 1 to 10, leaves the suffix empty and returns just
        /// ".png".
        /// </summary>
        public string GetCharSuffix(int itemIndex, int itemValue, int color = 0)
        {
            string itemSuffix = "";
            string fileType = ".png";
            string itemColor = "";

            // A color of 0 or below adds nothing, so "beard5.png" has no color while color 3 gives
            // "beard_3_5.png".
            if (color > 0)
            {
                itemColor = "_" + color + "_";
            }

            switch (itemIndex)
            {
                case 0: // Class
                    switch (itemValue)
                    {
                        case 1: // Warrior
                            itemSuffix = "warrior";
                            break;
                        case 2: // Mage
                            itemSuffix = "mage";
                            break;
                        case 3: // Scout
                            itemSuffix = "hunter";
                            break;
                        case 4: // Assassin
                            itemSuffix = "assassin";
                            break;
                        case 5: // Battlemage
                            itemSuffix = "battlemage";
                            break;
                        case 6: // Berserker
                            itemSuffix = "berserker";
                            break;
                        case 7: // Demonhunter
                            itemSuffix = "demonhunter";
                            break;
                        case 8: // Druid
                        // Druid, Bard and Necromancer reuse the mage class layer.
                        case 9: // Bard
                        case 10: // Necromancer
                            itemSuffix = "mage";
                            break;
                    }
                    break;
                case 1: // Mouth
                    itemSuffix += "mouth" + itemValue;
                    break;
                case 2: // Beard
                    itemSuffix += "beard" + itemColor + itemValue;
                    break;
                case 3: // Nose
                    itemSuffix += "nose" + itemValue;
                    break;
                case 4: // Eyes
                    itemSuffix += "eyes" + itemValue;
                    break;
                case 5: // Brows
                    itemSuffix += "brows" + itemColor + itemValue;
                    break;
                case 6: // Ears
                    itemSuffix += "ears" + itemValue;
                    break;
                case 7: // Hair
                    itemSuffix += "hair" + itemColor + itemValue;
                    break;
                case 8: // Special (Scar)
                    itemSuffix += "special" + itemValue;
                    break;
                case 9: // Special (Colored Horns)
                    // Female characters ignore the horn color, so only male names get the color
                    // segment here.
                    itemSuffix = !Male ? "special2" + itemValue : "special2" + itemColor + itemValue;
                    break;
            }

            return itemSuffix + fileType;
        }

        /// <summary>
        /// Produces the race name followed by "_", plus "female_" for non-male characters; for
        /// example an elf woman gives "elf_female_" and a human man gives "human_". A race outside
        /// the listed cases leaves only "_".
        /// </summary>
        public string GetCharPrefix()
        {
            string genderText = "";
            string raceText = "";

            switch (Race)
            {
                case RaceType.Human:     //Human
                    raceText = "human";
                    break;
                case RaceType.Elf:     //Elf
                    raceText = "elf";
                    break;
                case RaceType.Dwarf:     //Dwarf
                    raceText = "dwarf";
                    break;
                case RaceType.Gnome:    //Gnome
                    raceText = "gnome";
                    break;
                case RaceType.Orc:      //Orc
                    raceText = "orc";
                    break;
                case RaceType.Dark_Elf:     //DarkElf
                    raceText = "darkelf";
                    break;
                case RaceType.Goblin:    //Goblin
                    raceText = "goblin";
                    break;
                case RaceType.Demon:    //Demon
                    raceText = "demon";
                    break;
            }


            genderText += raceText + "_";

            if (!Male)
            {
                genderText += "female_";
            }

            return genderText;
        }

        #region Networking Porpoises
        /// <summary>
        /// Builds a folder address from a fixed base, the race name and 'm' or 'f', ending in '/';
        /// for example a male dwarf ends in "dwarf_m/". An unlisted race gives an empty race name.
        /// </summary>
        public string GetBaseUrl()
        {
            string baseUrl = "https://playagames.akamaized.net/res/sfgame_new/portraits/";

            string raceText = "";

            switch (Race)
            {
                case RaceType.Human:     //Human
                    raceText = "human";
                    break;
                case RaceType.Elf:     //Elf
                    raceText = "elf";
                    break;
                case RaceType.Dwarf:     //Dwarf
                    raceText = "dwarf";
                    break;
                case RaceType.Gnome:    //Gnome
                    raceText = "gnome";
                    break;
                case RaceType.Orc:      //Orc
                    raceText = "orc";
                    break;
                case RaceType.Dark_Elf:     //DarkElf
                    raceText = "darkelf";
                    break;
                case RaceType.Goblin:    //Goblin
                    raceText = "goblin";
                    break;
                case RaceType.Demon:    //Demon
                    raceText = "demon";
                    break;
            }

            return baseUrl + raceText + '_' + (Male ? 'm' : 'f') + '/';
        }

        /// <summary>
        /// Lets a CharacterImage stand where an Image is expected; a null instance converts to
        /// null, as does one whose Image has not been built or was cleared.
        /// </summary>
        public static implicit operator System.Drawing.Image(CharacterImage d) => d?.Image;

        /// <summary>
        /// Copies each compared field that differs and discards the built Image whenever any of
        /// them changed, so an unchanged newObj keeps the current picture; newObj must not be null.
        /// </summary>
        public void Update(CharacterImage newObj)
        {
            if (Beard != newObj.Beard)
            {
                Beard = newObj.Beard;
                Image = null;
            }

            if (Brows != newObj.Brows)
            {
                Brows = newObj.Brows;
                Image = null;
            }

            if (Class != newObj.Class)
            {
                Class = newObj.Class;
                Image = null;
            }

            if (HairColor != newObj.HairColor)
            {
                HairColor = newObj.HairColor;
                Image = null;
            }

            if (Ears != newObj.Ears)
            {
                Ears = newObj.Ears;
                Image = null;
            }

            if (Eyes != newObj.Eyes)
            {
                Eyes = newObj.Eyes;
                Image = null;
            }

            if (Hair != newObj.Hair)
            {
                Hair = newObj.Hair;
                Image = null;
            }

            if (Male != newObj.Male)
            {
                Male = newObj.Male;
                Image = null;
            }

            if (Mouth != newObj.Mouth)
            {
                Mouth = newObj.Mouth;
                Image = null;
            }

            if (Nose != newObj.Nose)
            {
                Nose = newObj.Nose;
                Image = null;
            }

            if (Race != newObj.Race)
            {
                Race = newObj.Race;
                Image = null;
            }

            if (Special != newObj.Special)
            {
                Special = newObj.Special;
                Image = null;
            }

            if (Special2 != newObj.Special2)
            {
                Special2 = newObj.Special2;
                Image = null;
            }

        }

        #endregion
    }
}
