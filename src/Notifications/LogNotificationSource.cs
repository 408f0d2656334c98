using TorleLix.Api;
using TorleLix.Common;

namespace TorleLix.Notifications;

/// Collects pending log notifications from all accounts and marks them as sent
/// only after the mail was accepted by the delivery port. Entries already flagged
/// with SentNotification are skipped, and entries of a failed delivery stay
/// pending for the next cycle.
internal sealed class LogNotificationSource(Func<Account[]> accounts)
{
	/// Gathers up to max unsent entries at or above the level from all accounts
	/// that have notifications enabled.
	public LogBatch CollectPending(LogWeight level, int max)
	{
		// Payload and Entries are filled in step, so index i of both describes the same log entry.
		var payload = new List<TorleLixLogEntry>(max);
		var entries = new List<LogEntry>(max);

		foreach(Account account in accounts())
		{
			// Stop once the mail is full, so later accounts are not read at all.
			if(payload.Count == max)
				break;

			if(!account.Settings.Notify)
				continue;

			// Only the remaining room is requested: with max 200 and 150 already taken, this
			// account adds at most 50.
			foreach(LogEntry entry in PendingEntries(account.Log, level, max - payload.Count))
			{
				payload.Add(TorleLixLogEntry.From(account.Identifier, entry));
				entries.Add(entry);
			}
		}

		return new(payload, entries);
	}

	/// The unsent entries at or above the level, at most max of them.
	internal static IEnumerable<LogEntry> PendingEntries(ILogger log, LogWeight level, int max)
	{
		int taken = 0;

		foreach(LogEntry entry in log.GetEntries())
		{
			// The limit is checked before the next entry is examined, so nothing past the max-th
			// match is yielded.
			if(taken == max)
				yield break;

			if(entry.SentNotification || entry.Weight < level)
				continue;

			taken++;

			yield return entry;
		}
	}

	/// <summary>
	/// Flags exactly the entries that were collected into this batch, nothing newer.
	/// </summary>
	public static void MarkSent(LogBatch batch)
	{
		foreach(LogEntry entry in batch.Entries)
			entry.SentNotification = true;
	}
}

internal sealed record LogBatch(
	IReadOnlyList<TorleLixLogEntry> Payload,
	IReadOnlyList<LogEntry> Entries);
