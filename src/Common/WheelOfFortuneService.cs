/*
 * Tracks one account's wheel-of-fortune state, namely lucky coins, spins used today, the next free
 * spin and the active wheel, and decides whether and how a spin is paid. Server data arrives
 * through UpdateConfig, which gives per-wheel daily caps, and UpdateActive, which gives the active
 * wheel and counters. EnterIfOutdated asks for that data at most about once per server day, or
 * hourly after an error. LuckyTurn needs a free bag slot and sends a spin paid as NextLuckyPayment
 * chooses. WheelOfFortuneData turns payment and reward enum values into localized text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using TorleLix.Properties;

namespace TorleLix.Common;

public class WheelOfFortune : GameElement, INotifyPropertyChanged
{
    public WheelOfFortune(Account acc) : base("WheelOfFortune", acc, LogSource.WheelOfFurtune)
    {

    }

    private int luckyCoins;
    public int LuckyCoins
    {
        get => luckyCoins;
        set
        {
            if (value == luckyCoins)
                return;

            // Assigned through the account's SetTrackedField rather than directly.
            Account.SetTrackedField(ref luckyCoins, value);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LuckyCoins)));
        }
    }
    private int luckyTurnsToday;
    public int LuckyTurnsToday
    {
        get => luckyTurnsToday;
        set
        {
            if (value == luckyTurnsToday)
                return;

            luckyTurnsToday = value;

            // Raises the account-level notifications as well as this object's own event.
            Account.NotifyPropertyChanged("WheelOfFortune");
            Account.NotifyPropertyChanged("WheelOfFortuneString");
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LuckyTurnsToday)));
        }
    }
    private DateTime luckyNextFreeTurn;
    public DateTime LuckyNextFreeTurn
    {
        get => luckyNextFreeTurn;
        set
        {
            // The account is notified only when the time moves by more than 30 s, so small
            // recomputation drift stays silent; the field is updated in every case.
            if (Math.Abs((luckyNextFreeTurn - value).TotalSeconds) > 30)
            {
                Account.NotifyPropertyChanged("WheelOfFortune");
            }
            luckyNextFreeTurn = value;
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public int? ActiveWheelType { get; private set; } = null;
    /// <summary>
    /// Maps wheel type to daily cap; it stays empty until UpdateConfig runs.
    /// </summary>
    private IReadOnlyDictionary<int, int> maxTurns = new Dictionary<int, int>();
    /// <summary>
    /// The configured cap for the active wheel wins; without one the cap is 20, or 40 during
    /// LuckyDay.
    /// </summary>
    public int MaxLuckyTurnsPerDay
    {
        get
        {
            if (ActiveWheelType is int key && maxTurns.TryGetValue(key, out int max))
                return max;
            if (!Account.EventEffects.HasFlag(EventEffect.LuckyDay))
                return 20;
            return 40;
        }
    }

    public FortunePaymentType NextLuckyPayment
    {
        get
        {
            // A free spin requires no spins today and the free time reached. Otherwise coins are
            // used if the balance after the 10-coin cost stays at or above MinLuckyCoins; for
            // example, 25 coins with a minimum of 20 gives 15, so mushrooms are chosen.
            if (LuckyTurnsToday == 0 && LuckyNextFreeTurn <= DateTime.Now)
            {
                    return FortunePaymentType.FreeTurn;
            }
            if (LuckyCoins - 10 < Account.Settings.MinLuckyCoins)
            {
                return FortunePaymentType.Mushrooms;
            }
            return FortunePaymentType.LuckyCoins;
        }
    }

    /// <summary>
    /// ignoreSettings lowers the floor to 0, so only the 10 coins for one spin are needed.
    /// </summary>
    private bool CheckLuckyCoins(bool ignoreSettings)
        => LuckyCoins - 10 >= (ignoreSettings ? 0 : Account.Settings.MinLuckyCoins);

    /// <summary>
    /// Needs strictly more mushrooms than the minimum and the mushroom setting enabled;
    /// ignoreSettings has no effect here.
    /// </summary>
    private bool CheckMushrooms()
        => (Account.Mushrooms > Account.Settings.MinMushrooms) && Account.Settings.LuckyTurnForMush;

    public bool LuckyTurnPossible(bool ignoreSettings = false)
    {
        bool ans = ActiveWheelType.HasValue && LuckyTurnsToday < MaxLuckyTurnsPerDay;
        if (ans)
        {
            ans = NextLuckyPayment switch
            {
                FortunePaymentType.FreeTurn => true,
                FortunePaymentType.LuckyCoins => CheckLuckyCoins(ignoreSettings),
                FortunePaymentType.Mushrooms => CheckMushrooms(),
                _ => false,
            };
        }
        return ans;
    }

    public Response? LuckyTurn()
    {
        // The bag check comes first, so a full bag logs a warning even when no spin would be
        // possible.
        if (Account.Bag.MakeFreeSlot() is not BagPosition)
        {
            Account.Log.writeLog(Resources.inventarVollWoF, LogWeight.Warn, LogSource.WheelOfFurtune);
            return null;
        }

        if (ActiveWheelType is not int fType || !LuckyTurnPossible())
        {
            return null;
        }
        // The payment type is read again here, matching the one checked in LuckyTurnPossible.
        return Account.Send(new WheelOfFortuneSpinCommand(fType, NextLuckyPayment));
    }

    private DateTime nextEnter;
    public Response? EnterIfOutdated()
    {
        // nextEnter starts at DateTime.MinValue, so the first call always sends.
        if (DateTime.Now < nextEnter)
            return null; //early

        Response resp = Account.Send(new WheelOfFortuneEnterCommand());
        var serverDate = Account.Server.CurrentTime;

        if (resp.IsError)
        {
            nextEnter = DateTime.Now.AddHours(1);
        }
        else
        {
            // The wait runs to one minute past the next server midnight, measured on the server
            // clock and added to local now; a server time of 23:30 gives 31 minutes.
            nextEnter =
                DateTime.Now +
                (serverDate.Date.AddDays(1) - serverDate).Add(TimeSpan.FromMinutes(1));
        }

        return resp;
    }

    /// <summary>
    /// Server response to WheelOfFortuneEnterCommand: an event count, then four values
    /// per event (wheel type, turns today, ..., next free turn)
    /// </summary>
    public void UpdateActive(IReadOnlyList<long> data)
    {
        // Each event takes four values starting at offset 1, and only offsets whose four values
        // fit are kept. For example, 9 values with a count of 2 keep offsets 1 and 5, since 5 + 3
        // = 8 < 9.
        int eventCount = data.Count > 0 ? (int)data[0] : 0;
        var validOffsets = Enumerable.Range(0, eventCount)
                                .Select(i => 1 + (i * 4))
                                .Where(offset => offset + 3 < data.Count)
                                .ToList();
        if (validOffsets.Count == 0)
        {
            ActiveWheelType = null;
            return;
        }

        // Prefers the first event with zero spins today, otherwise the first event.
        int activeOffset = validOffsets.FirstOrDefault(offset => data[offset + 1] == 0, validOffsets[0]);
        ActiveWheelType = (int)data[activeOffset];
        LuckyTurnsToday = (int)data[activeOffset + 1];
        LuckyNextFreeTurn = Account.Server.GetLocalTime(data[activeOffset + 3]);
    }

    /// <summary>
    /// #iwf#0/1047888002/20/-1749121175/2/29/5/0/7/1000/11/500/12/32/47/0/49/38935/51/1/71/0/80/5264/88/120/91/15/92/1/37/2
    /// </summary>
    public void UpdateConfig(IReadOnlyList<long> data)
    {
        long count = data.Count > 0 ? data[0] : 0;
        var next = new Dictionary<int, int>();
        // Each record is six values plus two more per the number in its second value; the first
        // value maps to the third. A record at 1 with data[2] = 2 puts the next at 11. The loop
        // stops after count records or when a record's first six values do not fit.
        for (int i = 1, done = 0; done < count && i + 5 < data.Count; i += 6 + 2 * (int)data[i + 1], done++)
        {
            next[(int)data[i]] = (int)data[i + 2];
        }
        // The whole map is replaced, so wheels absent from the new data lose their caps.
        maxTurns = next;
    }
}

public static class WheelOfFortuneData
{
    public static string getLuckyTurnPaymentText(FortunePaymentType type)
    {
        // The resource key is the enum name, and the suffix shows the cost; an undefined value
        // throws in the switch below.
        string ans = rm.GetString(Enum.GetName(type)!)!;
        string end = type switch
        {
            FortunePaymentType.LuckyCoins => " (10)",
            FortunePaymentType.Mushrooms => " (1)",
            FortunePaymentType.FreeTurn => "",
            _ => throw new SwitchExpressionException(type)
        };
        return ans + end;
    }

    public static string getResponseTypeText(FortuneResponseType type, int additionalValue)
    {
        // Undefined values return their number instead of a resource lookup.
        if (!Enum.IsDefined(type))
        {
            return $"unknown reward {(int)type}";
        }

        string ans = rm.GetString(Enum.GetName(type)!)!;
        if (type == FortuneResponseType.PetItem)
        {
            // For a value with no PetItemType name, GetName yields null, which concatenates as
            // empty parentheses.
            return ans + " (" + Enum.GetName(typeof(PetItemType), additionalValue) + ")";
        }
        return ans;
    }

    private static readonly ResourceManager rm = Resources.ResourceManager;
}
