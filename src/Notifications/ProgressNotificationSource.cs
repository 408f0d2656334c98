using TorleLix.Api;
using TorleLix.Common;
using TorleLix.Utilities;

namespace TorleLix.Notifications;

/// Builds the progress summary (level/XP, dungeons, attributes since the
/// baseline day) and keeps the "last sent" marker.
internal sealed class ProgressNotificationSource(Func<Account[]> accounts, TimeProvider time)
{
	private const string LastSentKey = "LAST_PROGRESS_SENT";

	/// Short retry backoff when a cycle could not build a summary.
	private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(15);

	/// After a start, wait a while so the first check does not land on
	/// not-yet-loaded data.
	private static readonly TimeSpan Warmup = TimeSpan.FromMinutes(5);

	/// First moment a progress check may run.
	private readonly DateTimeOffset _warmupUntil = time.GetLocalNow() + Warmup;

	private DateTime? _lastSent;
	private DateTimeOffset? _retryAfter;

	/// True when the last send lies before the baseline day (yesterday).
	/// Nothing is due while still warming up after a start, nor during a
	/// retry backoff.
	public bool IsDue(out DateTime since)
	{
		DateTimeOffset now = time.GetLocalNow();

		// Local midnight of the previous day. At 14:00 on day 10, since is 00:00 on day 9.
		since = now.DateTime.Date.AddDays(-1);

		if(IsWarmingUp(now, _warmupUntil))
			return false;

		// _retryAfter is never cleared. Once its time has passed, it no longer blocks.
		if(IsDeferred(now, _retryAfter))
			return false;

		// Loaded from the database once. If no value parses, now minus two days is used, which
		// always lies before since, so the first check is due.
		_lastSent ??=
			!DateTime.TryParse(DatabaseManager.GetRuntimeInfo(LastSentKey), out DateTime sent)
				? now.DateTime.AddDays(-2)
				: sent;

		// Strict less-than: after MarkSent(since), nothing is due until the local date advances,
		// so at most one summary goes out per day.
		return IsDueAt(_lastSent.Value, since);
	}

	internal static bool IsDueAt(DateTime lastSent, DateTime since) => lastSent < since;

	internal static bool IsDeferred(DateTimeOffset now, DateTimeOffset? retryAfter)
		=> retryAfter is { } after && now < after;

	internal static bool IsWarmingUp(DateTimeOffset now, DateTimeOffset warmupUntil)
		=> now < warmupUntil;

	/// Called after a cycle that wanted to send but built nothing: keep
	/// retrying, but only after the backoff.
	public void DeferRetry() => _retryAfter = time.GetLocalNow() + RetryDelay;

	/// One entry per logged-in account with its gains (XP, levels, attributes,
	/// honor, dungeon levels, fortress honor, pet levels) since the baseline;
	/// an account without a baseline is skipped.
	public TorleLixAccountProgress[] BuildSummary(DateTime since)
	{
		List<TorleLixAccountProgress> result = [];

		foreach(Account account in accounts())
		{
			// Logged-out accounts are omitted. If none are left, the summary is empty and the
			// caller defers a retry.
			if(!account.IsLoggedIn)
				continue;

			if(DeltaSince(account, since) is not { } delta)
				continue;

			result.Add(new()
			{
				Identifier = account.Identifier,
				Xp = delta.Xp,
				LevelGained = delta.Level,
				AttributeLevelBought = delta.AttributeLevels,
				HonorGained = delta.Honor,
				DungeonLevelFinished = delta.DungeonLevels,
				FortressHonorGained = delta.FortressHonor,
				PetLevelGained = delta.PetLevels
			});
		}

		return result.ToArray();
	}

	/// Called only after a successful send, so an error retries from the real
	/// baseline on the next cycle.
	public void MarkSent(DateTime since)
	{
		_lastSent = since;
		DatabaseManager.SetRuntimeInfo(LastSentKey, since.ToString());
	}

	/// Deltas of one account against its baseline snapshot at the given day,
	/// or null when there is no baseline.
	private static ProgressDelta? DeltaSince(Account account, DateTime since)
	{
		AccountHistory? history = DatabaseManager.GetBaseline(account, since);

		if(history is null)
			return null;

		// The deltas are not clamped and turn negative if a value dropped below the baseline.
		long xp = account.Experience - history.Xp;
		int levels = account.Level - history.Level;
		long attributes = account.BaseAttributes.Values.Sum() - history.Attributes;
		long honor = account.Honor - history.Honor;

		int dungeonLevels =
			account.DungeonCollection.Dungeons.Values.Where(v => v.Progress >= 0).Sum(v => v.Progress) -
			history.DungeonLevel;

		// A missing fortress, or no pets, gives 0 rather than a negative delta against the
		// baseline.
		int fortressHonor = account.Fortress is { } fort ? fort.Honor - history.FortressHonor : 0;

		int petLevels = account.PetCollection?.Pets.Length is > 0
			? account.PetCollection.Pets.Sum(v => v.Level) - history.PetLevel
			: 0;

		return new(xp, levels, attributes, honor, dungeonLevels, fortressHonor, petLevels);
	}
}

/// Period deltas for one account's progress payload.
internal readonly record struct ProgressDelta(
	long Xp,
	int Level,
	long AttributeLevels,
	long Honor,
	int DungeonLevels,
	int FortressHonor,
	int PetLevels);
