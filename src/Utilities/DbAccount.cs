/*
 * Entity Framework Core row for one account in the bot's SQLite database. The unique index on
 * ServerId plus AccountName allows each name only once per server.
 */
using System.ComponentModel.DataAnnotations;
using System.Numerics;
using Microsoft.EntityFrameworkCore;

namespace TorleLix.Utilities;

[Index(nameof(ServerId), nameof(AccountName), IsUnique = true)]
public class DbAccount
{
    [Key]
    public int AccountId { get; set; }

    public string AccountName { get; set; } = "";

    public int ServerId { get; set; }

    public int? GuildId { get; set; }

    public int GemLevel { get; set; }

    public int GemCount { get; set; }

    public int GemMineLevel { get; set; }

    public int DismantleCount { get; set; }

    public DateTime DismantleDate { get; set; }

    public DateTime LastBrowsed { get; set; }

    public int BrowsingMoneyLeft { get; set; }

    /// <summary>
    /// Saved as TEXT through the converter in BotDbContext, so a count beyond long's range is kept
    /// whole instead of failing to fit an INTEGER column.
    /// </summary>
    public BigInteger IdleCycleRunes { get; set; }

    public DateTime IdleCycleEnd { get; set; }
}
