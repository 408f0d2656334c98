using System.Linq;
using System.Numerics;
using Microsoft.EntityFrameworkCore;

namespace TorleLix.Utilities;

using TorleLix.Common;
using TorleLix.Properties;

public static class DatabaseManager
{
	private const int CreateAttempts = 3;

	/// <summary>
	/// Runs once per process, before any member is used, so every context below sees the migrated
	/// schema. If the migration throws, the type can't be initialized and every later call fails.
	/// </summary>
	static DatabaseManager()
	{
		LoggerExtensionsWithOptionalParameters.writeLog(Log.GeneralLog, Resources.OpeningDatabase, LogWeight.Debug, LogSource.Database);
		using (BotDbContext context = new BotDbContext())
		{
			context.Database.Migrate();
		}
	}

	public static string GetRuntimeInfo(string name)
	{
		using (BotDbContext db = new BotDbContext())
		{
			// A missing setting reads as an empty string, never null.
			return db.RuntimeInfos.Find(name)?.SettingValue ?? "";
		}
	}

	public static void SetRuntimeInfo(string name, string info)
	{
		using (var db = new BotDbContext())
		{
			var setting = GetOrCreate(
				db,
				() => db.RuntimeInfos.Find(name),
				() => new RuntimeInfo { SettingName = name, SettingValue = info });

			// A freshly created row already holds the value. This assignment is what updates an
			// existing row.
			setting.SettingValue = info;
			db.SaveChanges();
		}
	}

	public static List<GuildMessage> LoadGuildMessages(Guild g)
	{
		using (BotDbContext db = new BotDbContext())
		{
			DbServer dbServer = GetOrCreateServer(db, g.Server);
			DbGuild guild = GetOrCreateGuild(
				db,
				dbServer,
				g);
			// Only the 500 newest messages, by date then time, come back, oldest first. AsEnumerable
			// moves the mapping to the client so the message constructors aren't translated to SQL.
			return db.GuildMessages
				.Where(gm => gm.GuildId == guild.GuildId)
				.OrderByDescending(gm => gm.Date)
				.ThenByDescending(gm => gm.Time)
				.Take(500)
				.AsEnumerable()
				.Reverse()
				.Select(
					(gm) =>
					{
						// 0 and 2 match the Guild and RealWhisper values written by
						// SaveGuildMessages. Any other value loads as a standard whisper.
						if (gm.MessageType == 0)
						{
							return new GuildMessage(gm.Author, gm.Message, guild.GuildName, gm.Date,
								gm.Time);
						}

						return new WhisperMessage(
							gm.Author,
							gm.Message,
							guild.GuildName,
							gm.Date,
							gm.Time,
							gm.Receiver,
							gm.MessageType == MessageType.RealWhisper);
					})
				.ToList();
		}
	}

	/// <summary>
	/// Returns the row that find locates, or inserts the one from create. SaveChanges also flushes
	/// any other pending changes on db.
	/// </summary>
	internal static T GetOrCreate<T>(BotDbContext db, Func<T?> find, Func<T> create)
		where T : class
	{
		for (int attempt = 1; ; attempt++)
		{
			var existing = find();
			if (existing != null)
				return existing;

			var entity = create();
			db.Add(entity);
			try
			{
				// If the insert fails (for example, another context added the same row first), the
				// loop runs find again. On the third failure the exception propagates.
				db.SaveChanges();
				return entity;
			}
			catch (DbUpdateException)
			when (attempt < CreateAttempts)
			{
				// Detach the rejected entity so the next SaveChanges doesn't send it again.
				db.Entry(entity).State = EntityState.Detached;
			}
		}
	}

	internal static DbServer GetOrCreateServer(BotDbContext db, Server server)
	{
		return GetOrCreate(
			db,
			() => db.Servers.FirstOrDefault(s => s.ServerUrl == server.Url),
			() => new DbServer { ServerUrl = server.Url });
	}

	private static DbGuild GetOrCreateGuild(BotDbContext db, DbServer server, Guild guild)
	{
		return GetOrCreate(
			db,
			() => db.Guilds.FirstOrDefault(g => g.GuildName == guild.Name && g.ServerId == server.ServerId),
			() => new DbGuild { GuildName = guild.Name, ServerId = server.ServerId });
	}

	private static DbAccount GetOrCreateAccount(BotDbContext db, DbServer server, Account acc)
	{
		DbAccount account = GetOrCreate(
			db,
			() => db.Accounts.FirstOrDefault(a => a.AccountName == acc.Name && a.ServerId == server.ServerId),
			() =>
			{
				var newAccount = new DbAccount { AccountName = acc.Name, ServerId = server.ServerId };
				if (acc.Guild is { Name: { } name } && !string.IsNullOrEmpty(name))
				{
					   // The nested GetOrCreate saves only the guild, because newAccount isn't
					   // added to the context yet.
					   newAccount.GuildId = GetOrCreateGuild(db, server, acc.Guild).GuildId;
				}
				return newAccount;
			});

		// Keeps the stored guild link in step with the in-memory account on every lookup. A null
		// or empty guild name clears it. A write happens only when the link changes.
		var cur = acc.Guild?.Name;
		if (cur is not { Length: > 0 })
		{
			// does not belong to a guild
			if (account.GuildId != null)
			{
				account.GuildId = null;
				db.SaveChanges();
			}
		}
		else
		{
			// does belong to a guild
			var guild = GetOrCreateGuild(db, server, acc.Guild!);
			if (account.GuildId != guild.GuildId)
			{
				account.GuildId = guild.GuildId;
				db.SaveChanges();
			}
		}
		return account;
	}

	public static void SaveGuildMessages(Guild g)
	{
		var messages = g.Messages;
		// A null list leaves stored messages untouched. An empty list deletes them all.
		if (messages == null) return;
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, g.Server);
			var guild = GetOrCreateGuild(db, server, g);
			// ExecuteDelete runs at once, separately from the SaveChanges below, so the stored set
			// is replaced wholesale.
			db.GuildMessages
				.Where(gm => gm.GuildId == guild.GuildId)
				.ExecuteDelete();
			db.GuildMessages.AddRange(
				messages.Select(
					m =>
					{
						var guildMessages = new DbGuildMessage
						{
							GuildId = guild.GuildId,
							Author = m.Author,
							Date = m.Date,
							Message = m.Message,
							Time = m.Time,
							Receiver = ""
						};
						if (m is WhisperMessage whisper)
						{
							guildMessages.Receiver = whisper.Receiver;
							// Loading adds the receiver prefix again, so the text is kept without it.
							guildMessages.Message = whisper.Text;
							guildMessages.MessageType =
								whisper.isRealWhisper ? MessageType.RealWhisper : MessageType.StandardWhisper;
						}
						else
						{
							guildMessages.MessageType = MessageType.Guild;
						}

						return guildMessages;
					}));
			db.SaveChanges();
		}
	}

	public static AccountHistory? GetBaseline(Account acc, DateTime since)
	{
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, acc.Server);
			var account = GetOrCreateAccount(db, server, acc);

			// look for the most recent entry before `since`
			return ClosedBefore(db.AccountHistories, account.AccountId, since).FirstOrDefault()
				 // if delta is too old, there is no entry before `since`
				 ?? Oldest(db.AccountHistories, account.AccountId).FirstOrDefault();
		}
	}

	internal static IQueryable<AccountHistory> ClosedBefore(
		IQueryable<AccountHistory> histories,
		int accountId,
		DateTime since)
	{
		// Open entries (DateTo null) never match, since the comparison with null is not true in
		// SQL.
		return histories
			.Where(ah => ah.AccountId == accountId
				&& ah.DateTo < since)
			.OrderByDescending(ah => ah.DateTo);
	}

	internal static IQueryable<AccountHistory> Oldest(IQueryable<AccountHistory> histories, int accountId)
	{
		return histories
			.Where(ah => ah.AccountId == accountId)
			.OrderBy(ah => ah.DateFrom);
	}

	public static void SaveProgress(Account acc)
	{
		using var db = new BotDbContext();

		var server = GetOrCreateServer(db, acc.Server);
		var account = GetOrCreateAccount(db, server, acc);

		// With KeepStatisticsDays = 30, entries that started more than 30 days ago are removed. An
		// open entry that old is removed too, leaving nothing to seal.
		DateTime oldDate = DateTime.Now.AddDays(-GlobalSettings.Settings.KeepStatisticsDays);

		// delete old entries
		db.AccountHistories
			.Where(ah => ah.AccountId == account.AccountId
				&& ah.DateFrom < oldDate)
			.ExecuteDelete();

		// seal the last open entry
		var accountHistory = db.AccountHistories
			.FirstOrDefault(ah => ah.AccountId == account.AccountId && ah.DateTo == null);
		// At most one entry per account stays open (DateTo null). It is closed here before a new
		// open one is added.
		if (accountHistory is not null)
		{
			accountHistory.DateTo = DateTime.Now;
		}

		int petLevel = acc.PetCollection.Pets.Sum(p => p.Level);
		// Negative progress values are left out of the sum.
		int dungeonLevel = acc.DungeonCollection.Dungeons.Values
			.Where(d => d.Progress >= 0).Sum(v => v.Progress);
		long attributes = acc.BaseAttributes.Values.Sum();

		db.AccountHistories.Add(new AccountHistory
		{
			AccountId = account.AccountId,
			DateFrom = DateTime.Now,
			Xp = acc.Experience,
			Level = acc.Level,
			PetLevel = petLevel,
			DungeonLevel = dungeonLevel,
			Attributes = attributes,
			Honor = acc.Honor,
			FortressHonor = acc.Fortress.Honor
		});
		db.SaveChanges();
	}

	public static int GetAverageGemLevel(Account acc)
	{
		using (BotDbContext db = new BotDbContext())
		{
			DbServer server = GetOrCreateServer(db, acc.Server);
			var dbAccount = GetOrCreateAccount(db, server, acc);
			return dbAccount.GemLevel;
		}
	}

	public static int UpdateAverageGemLevel(Account acc, int gemlevel, int gemMineLevel)
	{
		using (BotDbContext db = new BotDbContext())
		{
			DbServer server = GetOrCreateServer(db, acc.Server);
			var dbAccount = GetOrCreateAccount(db, server, acc);
			// Levels of zero or below don't change the average, but the current one is still
			// saved, logged and returned.
			if (gemlevel > 0)
			{

				// A different mine level restarts the average at this gem, with a count of 1.
				if (dbAccount.GemMineLevel != gemMineLevel)
				{
					dbAccount.GemCount = 1;
					dbAccount.GemLevel = gemlevel;
				}
				else
				{
					// Running mean with truncating division; the long cast keeps the product from
					// overflowing. Example: average 10 over 3 gems, new 14: (30 + 14) / 4 = 11.
					dbAccount.GemLevel = (int)(((long)dbAccount.GemLevel * dbAccount.GemCount + gemlevel) / (dbAccount.GemCount + 1));
					dbAccount.GemCount++;
				}

				dbAccount.GemMineLevel = gemMineLevel;
			}

			db.SaveChanges();
			acc.Log.writeLog(String.Format(Resources.NewAverageGemLevel, dbAccount.GemLevel, dbAccount.GemCount),
				LogWeight.Info, LogSource.Database);
			return dbAccount.GemLevel;
		}
	}

	public static (DateTime countDate, int count) GetDismantledItemCount(Account acc)
	{
		using (BotDbContext db = new BotDbContext())
		{
			DbServer server = GetOrCreateServer(db, acc.Server);
			var dbAccount = GetOrCreateAccount(db, server, acc);
			return (dbAccount.DismantleDate, dbAccount.DismantleCount);
		}
	}

	public static void SetDismantledItemCount(Account acc, DateTime lastSet, int count)
	{
		using (BotDbContext db = new BotDbContext())
		{
			DbServer server = GetOrCreateServer(db, acc.Server);
			var dbAccount = GetOrCreateAccount(db, server, acc);
			dbAccount.DismantleCount = count;
			dbAccount.DismantleDate = lastSet;
			db.SaveChanges();
		}
	}

	public static DateTime GetLastBrowsedPotions(Account acc)
	{
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, acc.Server);
			var account = GetOrCreateAccount(db, server, acc);
			return account.LastBrowsed;
		}
	}

	public static void SetLastBrowsedPotions(Account acc, DateTime lastSet)
	{
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, acc.Server);
			var account = GetOrCreateAccount(db, server, acc);
			account.LastBrowsed = lastSet;
			db.SaveChanges();
		}
	}

	public static int GetBrowsingMoney(Account acc)
	{
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, acc.Server);
			var account = GetOrCreateAccount(db, server, acc);
			return account.BrowsingMoneyLeft;
		}
	}

	public static void SetBrowsingMoney(Account acc, int moneyLeft)
	{
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, acc.Server);
			var account = GetOrCreateAccount(db, server, acc);
			account.BrowsingMoneyLeft = moneyLeft;
			db.SaveChanges();
		}
	}

	public static void SetIdleCycle(Account acc, DateTime cycleStart, BigInteger oldRunes)
	{
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, acc.Server);
			var account = GetOrCreateAccount(db, server, acc);
			account.IdleCycleRunes = oldRunes;
			account.IdleCycleEnd = cycleStart;
			db.SaveChanges();
		}
	}

	public static (DateTime start, BigInteger runes) GetIdleCycle(Account acc)
	{
		using (var db = new BotDbContext())
		{
			var server = GetOrCreateServer(db, acc.Server);
			var account = GetOrCreateAccount(db, server, acc);
			return (account.IdleCycleEnd, account.IdleCycleRunes);
		}
	}
}
