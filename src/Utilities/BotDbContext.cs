using System.Numerics;
using Microsoft.EntityFrameworkCore;

namespace TorleLix.Utilities;

/// <summary>The bot's SQLite database, TorleLix.db in the program's directory.</summary>
public class BotDbContext : DbContext
{
    public DbSet<RuntimeInfo> RuntimeInfos => Set<RuntimeInfo>();

    public DbSet<DbServer> Servers => Set<DbServer>();

    public DbSet<DbGuild> Guilds => Set<DbGuild>();

    public DbSet<DbAccount> Accounts => Set<DbAccount>();

    public DbSet<DbGuildMessage> GuildMessages => Set<DbGuildMessage>();

    public DbSet<AccountHistory> AccountHistories => Set<AccountHistory>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlite($"Data Source={Path.Combine(AppContext.BaseDirectory, "TorleLix.db")}");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // SQLite has no column type for it; the decimal text keeps every digit.
        modelBuilder.Entity<DbAccount>().Property(a => a.IdleCycleRunes)
            .HasConversion(v => v.ToString(), s => BigInteger.Parse(s));
    }
}
