/*
 * Parses a slash-separated battle result into outcome, gold, XP, mushroom, honor and, for fortress
 * fights, stone and wood changes, plus an optional won item. It also builds localized log lines
 * from those values.
 */
namespace TorleLix.Common;

using Properties;
using System.Text;

/// <summary>
/// Holds information about the result of a single battle
/// </summary>
public class BattleReward
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BattleReward"/> class.
    /// </summary>
    /// <param name="rewardString">The reward string.</param>
    /// <param name="server">The server.</param>
    /// <param name="isFortressFight"></param>
    public BattleReward(string rewardString, Server server = null, bool isFortressFight = false)
    {
        // Trailing slashes are removed so they don't create empty fields at the end.
        rewardString = rewardString.TrimEnd('/');
        try
        {
            // Each field becomes a number, with 0 as the fallback. Index 0 equal to 1 means a win;
            // index 1 isn't read.
            var splitstring = rewardString.Split('/').Select(s => s.ConvertToInt64(0)).ToArray();

            Won = splitstring[0] == 1;

            // Gold comes in hundredths: 12345 becomes 123.45.
            if (splitstring.Length > 2) GoldChange = splitstring[2] / 100.0;
            if (splitstring.Length > 3) XPChange = (int)splitstring[3];
            if (splitstring.Length > 4) MushChange = (int)splitstring[4];
            if (splitstring.Length > 5) HonorChange = (int)splitstring[5];
            // Stone and wood are read only for fortress fights with at least 25 fields, from
            // indexes 21 and 22.
            if (isFortressFight && splitstring.Length >= 25)
            {
                StoneChange = splitstring[21];
                WoodChange = splitstring[22];
            }

            // A nonzero field 9 marks an item; it is parsed from the raw string fields starting at
            // that index. A short response is caught below and only logged, leaving the fields
            // read so far.
            if (splitstring.Length > 9 && splitstring[9] != 0)
            {
                WonItem = Item.parseItem(rewardString.Trim('/').Split('/').ToList(), 9, server);
            }
        }
        catch (IndexOutOfRangeException ex)
        {
            Log.GeneralLog
                .writeLog("Malformed battle response: " + rewardString, LogWeight.Error, LogSource.RequestResponse, ex);
        }
    }

    public bool Won { get; set; }
    public int MushChange { get; }
    public double GoldChange { get; }
    public int XPChange { get; }
    public int HonorChange { get; }
    public long WoodChange { get; }
    public long StoneChange { get; }

    public Item WonItem { get; private set; }

    public string LocalizedResultString => Won
        ? Resources.gewonnen
        : Resources.verloren;

    /// <summary>
    /// Returns the log lines in the format:
    /// won/lost honor: value
    /// won/lost silver: value
    /// won mushrooms: value
    /// </summary>
    /// <param name="showMushrooms"></param>
    /// <param name="showZero"></param>
    /// <returns></returns>
    public string GetStandardRewardLogString(bool showMushrooms = true, bool showZero = false)
    {
        var message = new StringBuilder();
        // Values are shown as absolute numbers, because the won or lost wording comes from
        // LocalizedResultString.
        if (HonorChange != 0 | showZero)
            append(message, Resources.Ehre, Math.Abs(HonorChange).Pretty());
        if (GoldChange != 0 | showZero)
        {
            append(message, Resources.Gold, Math.Abs((long)GoldChange).Pretty());
            // Silver is the hundredths part of gold: 123.45 gives 12345 % 100 = 45, while the line
            // above shows 123.
            append(message, Resources.Silber, Math.Abs(Math.Round(GoldChange * 100) % 100).Pretty());
        }

        if (XPChange != 0 | showZero)
            append(message, Resources.XP, Math.Abs(XPChange).Pretty());
        // Mushrooms are added only when showMushrooms is true, even if showZero is set.
        if ((MushChange != 0 | showZero) & showMushrooms)
            append(message, Resources.Mushrooms, Math.Abs(MushChange).Pretty());

        return message.ToString();

        void append(StringBuilder message, string resource, string value)
        {
            message.AppendLine($"{resource} {LocalizedResultString}: {value}");
        }
    }
}
