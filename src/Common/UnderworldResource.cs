/*
 * Tracks one underworld resource's stored and in-building amounts and estimates how much has built
 * up since the last server timestamp. Gather runs guards for resource caps, the producing
 * building's level and a running upgrade, logs the estimated amount, then sends the gather
 * command. For ALU it repeats the gather as long as the estimate stays above zero.
 */
using System;
using TorleLix;
using TorleLix.Common;
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class UnderworldResource(UnderworldResourceType type, Underworld und)
    : GameElement("UnderworldResource", und.Account, LogSource.Underworld)
{
    #region Fields

    public readonly UnderworldResourceType ResourceType = type;
    public readonly Underworld Underworld = und;

    #endregion

    #region Properties

    public long Saved
    {
        get;
        set; }

    public long MaxSave
    {
        get;
        set; }

    public long MaxSaveNext
    {
        get;
        set; }

    public long InBuilding
    {
        get;
        set; }

    public long MaxInBuilding
    {
        get;
        set; }

    public long PerHour
    {
        get;
        set; }

    /// <summary>
    /// Adds the hourly rate times the hours elapsed since RessourceTimeStamp, using local time
    /// shifted by the server offset. For example, PerHour 600 after 30 minutes adds 300, and the
    /// total is capped at MaxInBuilding.
    /// </summary>
    public double CurrentInBuilding
    {
        get
        {
            var inBuilding = (
                     SFTools.TimeReturnDateUtcToUnix(DateTime.Now.Subtract(Account.Server.TimeDiff)) -
                     (Underworld.RessourceTimeStamp + 3)) /
                     3600.0; // Der Server rechnet immer 3 sek drauf

            if (inBuilding < 0)
                inBuilding = 0;
            var countInBuilding = InBuilding + inBuilding * PerHour;

            if (countInBuilding > MaxInBuilding)
                countInBuilding = MaxInBuilding;
            return countInBuilding;
        }
    }

    public TimeSpan BuildingFullDate
    {
        get
        {
            var diff = MaxInBuilding - CurrentInBuilding;

            if (diff < 0)
                diff = 0;

            // Per-second rate: PerHour 3600 gives 1, so 3600 missing units take 3600 seconds. The
            // server offset is subtracted from the result; a zero rate returns zero.
            var dif_h = PerHour / 60.0 / 60.0;

            if (dif_h == 0)
                return TimeSpan.FromSeconds(0);
            return TimeSpan.FromSeconds(diff / dif_h) - Account.Server.TimeDiff;
        }
    }

    #endregion

    #region Public Methods

    public void Gather()
    {
        var resName = ResourceType.ToLocalizedString();

        // Max ressource cap guard
        switch (ResourceType)
        {
            case UnderworldResourceType.None:
                return;

            case UnderworldResourceType.Gold:
                // The threshold is the largest long value written as a double, so gold at that cap
                // is never gathered.
                if (Account.Gold >= 9.223372036854776E+18)
                {
                    Warn(Resources.UnderworldGoldCapReached);
                    return;
                }
                break;

            case UnderworldResourceType.ALU:
                if (CurrentInBuilding == 0)
                    return;
                break;

            case UnderworldResourceType.Souls:
                if (Saved >= MaxSave)
                {
                    WarnFmt(Resources.FortressStorageFull, resName);
                    return;
                }
                break;
        }


        // Parent building level guard
        var parentBuilding = Underworld.Buildings[ResourceType.ProducingBuilding()];
        // Nothing is gathered while the producing building is unbuilt.
        if (parentBuilding.Level <= 0)
            return;

        // Building is upgrading guard
        if (Underworld.BuildingUpgrade == parentBuilding.BuildingType)
        {
            if (ResourceType != UnderworldResourceType.Gold)
                return;

            if (Underworld.Buildings[UnderworldBuildingType.GoldPit].Level < 25)
                return;
        }

        var currentResource = (long)CurrentInBuilding;
        // This is only the logged amount: gold is scaled down by 100, and souls are limited to the
        // free storage space.
        var gather = ResourceType switch
          {
            UnderworldResourceType.None => 0L,
            UnderworldResourceType.Gold => currentResource / 100,
            UnderworldResourceType.Souls => Math.Min(MaxSave - Saved, currentResource),
            UnderworldResourceType.ALU => currentResource,
        };

        InfoFmt(Resources.Gathered, gather.Pretty(), resName);

        var result = Account.Send(new UnderworldGatherCommand(ResourceType));
        if (result.IsError)
        {
            Warn("Could not collect " + resName + " : " + result.ErrorString);
            return;
        }

        // Since ALU produces very slowly usually, it is likely this can gather again for another quest completion response
        if (ResourceType == UnderworldResourceType.ALU)
        {
            // After an ALU gather, any fight response logs its quest end, and the method calls
            // itself again while the estimate is still positive, rerunning every guard.
            result.FightResponse?.LogQuestEnd();
            if (CurrentInBuilding > 0)
                Gather();
        }
    }

    #endregion
}
