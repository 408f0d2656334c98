using Microsoft.EntityFrameworkCore;

namespace TorleLix.Utilities;

/// <summary>An account's values from DateFrom on; DateTo is null while it is the newest.</summary>
[Index(nameof(AccountId))]
public class AccountHistory
{
    public int Id { get; set; }

    public int AccountId { get; set; }

    public DateTime DateFrom { get; set; }

    public DateTime? DateTo { get; set; }

    public long Xp { get; set; }

    public int Level { get; set; }

    public int PetLevel { get; set; }

    public int DungeonLevel { get; set; }

    public long Attributes { get; set; }

    public long Honor { get; set; }

    public int FortressHonor { get; set; }
}
