/*
 * Maps fortress building and resource types to display text, recruitable units, produced
 * resources, level caps and unlock levels, and estimates and gathers one fortress resource.
 * FortressResource works out how much has built up in its building since the fortress's last
 * resource update, using the server's time difference. Gather sends a gather command through the
 * owning account and logs the amount it expects went into storage. ProducedResource and
 * ProducingBuilding map Wooder, Stoner and Academy to Wood, Stone and Experience and back.
 */
namespace TorleLix.Common;

public static class FortressBuildingTypeExtensions {
    /// <summary>
    /// None and GemSearch return fixed English text; every other listed building uses a resource
    /// string.
    /// </summary>
    public static string ToLocalizedString(this FortressBuildingType building) => building switch {
        FortressBuildingType.Fortress    => TorleLix.Properties.Resources.FortressFortress,
        FortressBuildingType.Worker      => TorleLix.Properties.Resources.FortressWorker,
        FortressBuildingType.Wooder      => TorleLix.Properties.Resources.FortressWooder,
        FortressBuildingType.Stoner      => TorleLix.Properties.Resources.FortressStoner,
        FortressBuildingType.GemMine     => TorleLix.Properties.Resources.FortressGemMine,
        FortressBuildingType.Academy     => TorleLix.Properties.Resources.FortressAcademy,
        FortressBuildingType.Guild       => TorleLix.Properties.Resources.FortressGuild,
        FortressBuildingType.Barracks    => TorleLix.Properties.Resources.FortressBarracks,
        FortressBuildingType.MagicTower  => TorleLix.Properties.Resources.FortressMagicTower,
        FortressBuildingType.Treasury    => TorleLix.Properties.Resources.FortressTreasury,
        FortressBuildingType.Forge       => TorleLix.Properties.Resources.FortressForge,
        FortressBuildingType.Wall        => TorleLix.Properties.Resources.FortressWall,
        FortressBuildingType.GroupBonus  => TorleLix.Properties.Resources.FortressGroupBonus,
        FortressBuildingType.None        => "No building",
        FortressBuildingType.GemSearch   => "Gem Search"
    };
    
    /// <summary>
    /// Only Guild, MagicTower and Barracks recruit units; every other building gives null, so
    /// callers must check before using the result.
    /// </summary>
    public static FortressUnitType? RecruitableUnitType(this FortressBuildingType fortressBuilding) => fortressBuilding switch {
        FortressBuildingType.Guild      => FortressUnitType.Archer,
        FortressBuildingType.MagicTower => FortressUnitType.Magicians,
        FortressBuildingType.Barracks   => FortressUnitType.Soldier,
        _                               => null
    };

    /// <summary>
    /// Buildings that produce nothing, Fortress and Treasury among them, give None rather than
    /// null, unlike RecruitableUnitType.
    /// </summary>
    public static FortressResourceType ProducedResource(this FortressBuildingType fortressBuilding) => fortressBuilding switch {
        FortressBuildingType.Wooder   => FortressResourceType.Wood,
        FortressBuildingType.Stoner   => FortressResourceType.Stone,
        FortressBuildingType.Academy  => FortressResourceType.Experience,
        _                             => FortressResourceType.None
    };

    /// <summary>
    /// None, GemSearch and any other unlisted value get a cap of 0; GemMine allows the most levels,
    /// 100.
    /// </summary>
    public static int MaxLevel(this FortressBuildingType buildingType) => buildingType switch {
        FortressBuildingType.Fortress   => 20,
        FortressBuildingType.Worker     => 15,
        FortressBuildingType.Wooder     => 20,
        FortressBuildingType.Stoner     => 20,
        FortressBuildingType.Treasury   => 45,
        FortressBuildingType.GemMine    => 100,
        FortressBuildingType.Academy    => 20,
        FortressBuildingType.Guild      => 15,
        FortressBuildingType.Barracks   => 15,
        FortressBuildingType.MagicTower => 15,
        FortressBuildingType.Forge      => 20,
        FortressBuildingType.Wall       => 20,
        FortressBuildingType.GroupBonus => 20,
        _                               => 0
    };

    /// <summary>
    /// Fortress, None and GemSearch need fortress level 0, so they never block; for example,
    /// Academy is unlocked only once the fortress reaches level 6.
    /// </summary>
    public static int RequiredFortressLevel(this FortressBuildingType buildingType) => buildingType switch {
        FortressBuildingType.None        => 0,
        FortressBuildingType.Fortress    => 0,
        FortressBuildingType.Worker      => 1,
        FortressBuildingType.Wooder      => 1,
        FortressBuildingType.Stoner      => 1,
        FortressBuildingType.Treasury    => 2,
        FortressBuildingType.GemMine     => 3,
        FortressBuildingType.Barracks    => 4,
        FortressBuildingType.Wall        => 4,
        FortressBuildingType.Guild       => 5,
        FortressBuildingType.GemSearch   => 0,
        FortressBuildingType.Academy     => 6,
        FortressBuildingType.MagicTower  => 7,
        FortressBuildingType.Forge       => 7,
        FortressBuildingType.GroupBonus  => 1
    };
}

/// <summary>
/// Holds the storage and production figures for one resource type of one fortress; the base element
/// is bound to the fortress's account.
/// </summary>
public sealed class FortressResource : GameElement {
    public readonly Fortress Fortress;
    public readonly FortressResourceType ItemType;
    /// <summary>
    /// Reads fortress.Account before anything else, so a fortress must be given.
    /// </summary>
    public FortressResource(FortressResourceType type, Fortress fortress) : base("FortressResource", fortress.Account) => (ItemType, Fortress) = (type, fortress);
    public long Saved { get; set; } // Resources in storage
    public long MaxSave { get; set; } // Max resources in storage
    public long MaxSaveNext { get; set; } // Max resources in storage in the next level
    public long InBuilding { get; set; }       // Resources in the building
    public long MaxInBuilding { get; set; } // Max resources in the building
    public int PerHour { get; set; } // Resources per hour

    /// <summary>
    /// Estimates the current amount in the building by adding the hours elapsed since the last
    /// update times PerHour, capped at MaxInBuilding; e.g. InBuilding 40, PerHour 100 and 1800
    /// seconds elapsed give 40 + 0.5 × 100 = 90.
    /// </summary>
    public double CurrentlyInBuilding() {
        // Local time is shifted by the server's time difference before conversion, and elapsed
        // time is counted from three seconds after LastResourceUpdate.
        var secondsPassed = SFTools.TimeReturnDateUtcToUnix(DateTime.Now.Subtract(Account.Server.TimeDiff)) - (Fortress.LastResourceUpdate + 3);
        var hoursPassed = secondsPassed / 3600d;
        // A clock behind the update time would give negative hours, so they are clamped to zero
        // and the estimate never drops below InBuilding through elapsed time.
        if (hoursPassed < 0) hoursPassed = 0;
        var res = InBuilding + hoursPassed * PerHour;
        return Math.Min(res, MaxInBuilding);
    }

    public TimeSpan BuildingExpectedFullIn() {
        var remaining = MaxInBuilding - CurrentlyInBuilding();
        if (remaining < 0) remaining = 0;
        // Despite its name this is the rate per second; e.g. 50 units remaining at 100 per hour
        // gives 50 / (100 / 3600) = 1800 seconds.
        var remainingHours = PerHour / 60.0 / 60.0;
        return TimeSpan.FromSeconds(remaining / remainingHours);
    }

    /// <summary>
    /// Returns null without contacting the server only when storage is full; otherwise it returns
    /// the server response, even when that response is an error.
    /// </summary>
    public Response? Gather() {
        // Experience has no storage cap, so it is gathered even when Saved reaches MaxSave.
        if (Saved >= MaxSave && ItemType != FortressResourceType.Experience) {
            WarnFmt(TorleLix.Properties.Resources.FortressStorageFull, ItemType.ToLocalizedString());
            return null;
        }

        // The estimate is truncated to whole units before being compared with free storage.
        var inBuilding = (int)CurrentlyInBuilding();
        // Free storage limits the logged amount; e.g. MaxSave 1000, Saved 900 and 250 in the
        // building log 100, while Experience logs all 250.
        var addedToStorage = ItemType == FortressResourceType.Experience ? inBuilding : inBuilding > MaxSave - Saved ? MaxSave - Saved : inBuilding;
        // The logged amount is computed before this call and is not taken from the response.
        var response = Fortress.Account.Send(new FortressGatherCommand(ItemType));
        if (response.IsError) {
            Warn($"Could not gather fortress {ItemType.ToLocalizedString()}: {response.ErrorString}");
            return response;
        }

        var resPart = ItemType switch {
            FortressResourceType.None       => "Gathered nothing",
            FortressResourceType.Wood       => TorleLix.Properties.Resources.GatheredWood,
            FortressResourceType.Stone      => TorleLix.Properties.Resources.GatheredStone,
            FortressResourceType.Experience => TorleLix.Properties.Resources.GatheredExperience
        };
    
        InfoFmt(resPart, addedToStorage.Pretty());
        return response;
    }
}

public static class FortressItemTypeExtensions {
    public static string ToLocalizedString(this FortressResourceType type) => type switch {
        FortressResourceType.None       => "no resource",
        FortressResourceType.Wood       => TorleLix.Properties.Resources.FortressWood,
        FortressResourceType.Stone      => TorleLix.Properties.Resources.FortressStone,
        FortressResourceType.Experience => TorleLix.Properties.Resources.XP
    };

    /// <summary>
    /// None has no producing building and gives null.
    /// </summary>
    public static FortressBuildingType? ProducingBuilding(this FortressResourceType type) {
        return type switch {
            FortressResourceType.Wood       => FortressBuildingType.Wooder,
            FortressResourceType.Stone      => FortressBuildingType.Stoner,
            FortressResourceType.Experience => FortressBuildingType.Academy,
            FortressResourceType.None       => null
        };
    }
    /// <summary>
    /// Wood, Stone and Experience map to 1, 2 and 3; None and any unlisted value give 0.
    /// </summary>
    public static int IntValue(this FortressResourceType type) => type switch {
        FortressResourceType.Wood       => 1,
        FortressResourceType.Stone      => 2,
        FortressResourceType.Experience => 3,
        _                               => 0
    };
}
