/*
 * Tracks dismantle charges, metal, arcane and how many normal (non-Stinks) items were dismantled
 * today, kept in the database across restarts. IsAllowedToDismantle applies the settings to each
 * item, Dismantle sends one command and updates the daily count, and DismantleAll walks a batch
 * until charges run out or a request fails. The daily count is reset lazily by comparing the
 * stored day with today.
 */
namespace TorleLix.Common;

using Properties;
using Utilities;

public sealed class Blacksmith : GameElement
{
    private int metal;
    private int arcane;

    // Track how many normal items were successfully dismantled and on which day
    private DateOnly _normalItemsDismantledDay;
    private int _normalItemsDismantled;

    public Blacksmith(Account acc) : base("Blacksmith", acc, LogSource.Blacksmith)
    {
        var (day, dismantled) = DatabaseManager.GetDismantledItemCount(acc);
        _normalItemsDismantledDay = DateOnly.FromDateTime(day);
        _normalItemsDismantled = dismantled;
    }

    public int DismantleLeft { get; internal set; }

    public int Metal
    {
        get => metal;
        set => Account.SetTrackedField(ref metal, value);
    }

    public int Arcane
    {
        get => arcane;
        set => Account.SetTrackedField(ref arcane, value);
    }

    public DateTime LastSpend { get; private set; }

    public int NormalItemsDismantledToday()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        // A stored day before today reads as 0 without changing the fields;
        // IncrementNormalItemsDismantled rewrites them.
        return _normalItemsDismantledDay < today ? 0 : _normalItemsDismantled;
    }

    public bool IsUnlocked => Account.Level >= 90
                              && Account.PetCollection.TotalNumberOfCollectedPets > 0;

    public bool DismantleAllowed =>
        IsUnlocked
        && DismantleLeft > 0
        && Settings.BlackSmithDismantle;

    public void UpdateFromSmith(string smith)
    {
        var intArray = smith.MakeList().Select(value => value.ConvertToInt64(0)).ToArray();
        DismantleLeft = (int)intArray[0];
        // Field 0 is the charges left and field 1 a server timestamp, turned into local time.
        LastSpend = Account.Server.GetLocalTime(intArray[1], 0);
    }

    public bool IsAllowedToDismantle(Item item)
    {
        if (!DismantleAllowed || !item.CanEqip) return false;

        // Warrior and BattleMage weapons need at least two charges left.
        if (item is Weapon wp && wp.Class is ClassType.Warrior or ClassType.BattleMage && DismantleLeft < 2)
            return false;

        if (!item.Stinks && NormalItemsDismantledToday() >= Settings.BlackSmithDismantleMaxValueItems)
            return false;

        // I don't know exactly what the actual servers limits for starting dismantle enchants are, but I saw a few instances of ineffective dismantle requests
        // within the last few seconds of a day, despite having multiple dismantle charges left.
        // So estimate 30 minutes as a safe delay for enchant availability, this guarantees DismantleLeft is correct too
        var now = Account.Server.CurrentTime;
        // In the last half hour of the server day, the arcane, multi-attribute and profit checks
        // are skipped; the checks above still apply.
        if (Settings.BlackSmithDismantleIgnoreRestrictionsBeforeMidnight && now.Hour == 23 && now.Minute >= 30)
            return true;

        var minArcane = Settings.BlackSmithDismantleMinArcane;
        if (minArcane > 0 && item.DismantleReward().Arcane < minArcane)
            return false;

        if (Settings.BlackSmithDismantleOnlyMultiAttribute)
        {
            // An item with at most one positive attribute is rejected.
            if (item.Attributes.Values.Count(a => a > 0) <= 1)
                return false;
        }

        if (!Settings.BlackSmithDismantleUseMaxProfit)
            return true;

        // A limit of 0 or less means no cap; otherwise the item's current max profit must be below
        // it.
        var limit = Settings.BlackSmithDismantleMaxProfit;
        return limit <= 0
               || item.getCurrentMaxProfit(Account) < limit;
    }

    public Response? Dismantle(Item item, BagPosition pos)
    {
        // Returns null when no charges are left, which DismantleAll treats as the end of the
        // batch.
        if (DismantleLeft <= 0)
            return null;
        InfoFmt(Resources.LogBlacksmithDismantling, item.Position.ToLocalizedString(),
            item.getCurrentMaxProfit(Account));
        var resp = Account.Send(new BlacksmithCommand(BlacksmithCommandType.Disenchant, pos));
        var error = resp.Error;
        if (error != null)
        {
            WarnFmt(Resources.LogBlacksmithDismantleFailed, item.Position.ToLocalizedString(), error,
                DismantleLeft);
            // Only this error zeroes the charges locally; other errors leave DismantleLeft
            // unchanged.
            if (resp.ErrorType == ResponseType.ERR_NO_MORE_DISMANTLE_TODAY)
                // sanity update to stop dismantling
                DismantleLeft = 0;
            return resp;
        }

        if (!item.Stinks)
            IncrementNormalItemsDismantled();
        return resp;
    }

    public void DismantleAll(IEnumerable<(BagPosition pos, Item item)> items)
    {
        foreach (var (pos, item) in items)
        {
            if (!IsAllowedToDismantle(item))
                continue;
            //Dismantle
            var response = Dismantle(item, pos);
            if (response == null)
                break;
            // A failed request stops the whole batch, as a null result does.
            if (!response.IsSuccess) return;
        }
    }

    private void IncrementNormalItemsDismantled()
    {
        // A stale day counts from 0, so the first item of a new day stores 1, saved with today's
        // date at midnight.
        _normalItemsDismantled = NormalItemsDismantledToday() + 1;
        _normalItemsDismantledDay = DateOnly.FromDateTime(DateTime.Today);
        DatabaseManager.SetDismantledItemCount(Account, _normalItemsDismantledDay.ToDateTime(TimeOnly.MinValue),
            _normalItemsDismantled);
    }
}
