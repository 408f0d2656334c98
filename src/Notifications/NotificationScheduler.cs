/*
 * Runs a periodic loop that, on each tick, takes one settings snapshot and mails first the
 * progress summary and then the pending log entries, each only when its toggle and a valid
 * receiver allow it. UpdateInterval restarts the loop whenever the interval changes by cancelling
 * the previous token, and a zero or negative interval just stops it. Each source is marked sent
 * only after the mail service reports delivery, so a failed send is retried on a later tick.
 */
using System.Net.Mail;
using TorleLix.Api;
using TorleLix.Common;
using TorleLix.Properties;

namespace TorleLix.Notifications;

/// Runs the outgoing notifications periodically: account logs and the progress
/// summary, each behind its own toggle.
internal sealed class NotificationScheduler(
	ApiMailService mail,
	LogNotificationSource logs,
	ProgressNotificationSource progress)
{
	private const int MaxEntriesPerMail = 200;

	private CancellationTokenSource? _cts;
	private TimeSpan? _interval;

	public void UpdateInterval(TimeSpan interval)
	{
		// The interval is stored before the zero check, so repeating a non-positive value keeps
		// the loop stopped without further work.
		if(_interval == interval)
			return;

		_interval = interval;

		_cts?.Cancel();
		_cts = null;

		if(interval <= TimeSpan.Zero)
			return;

		CancellationTokenSource next = new();
		_cts = next;

		// The task is not awaited; errors during a tick are caught and logged inside RunAsync.
		_ = RunAsync(interval, next.Token);
	}

	private async Task RunAsync(TimeSpan interval, CancellationToken ct)
	{
		using PeriodicTimer timer = new(interval);

		while(true)
		{
			try
			{
				// Cancellation surfaces as OperationCanceledException, which ends the loop below.
				if(!await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
					break;

				await NotifyAsync().ConfigureAwait(false);
			}
			catch(OperationCanceledException)
			{
				break;
			}
			catch(Exception ex)
			{
				// A failed tick is only logged, and the loop waits for the next one.
				Log.GeneralLog.Warn("notification run failed", LogSource.Core, ex);
			}
		}
	}

	private async Task NotifyAsync()
	{
		NotificationSettings settings = NotificationSettings.Capture();

		await DeliverProgressAsync(settings).ConfigureAwait(false);
		await DeliverLogsAsync(settings).ConfigureAwait(false);
	}

	private async Task DeliverLogsAsync(NotificationSettings settings)
	{
		if(!settings.LogEnabled || settings.Receiver is not { } receiver)
			return;

		// At most 200 entries go into one mail; the rest stay pending for later ticks.
		LogBatch batch = logs.CollectPending(settings.Level, MaxEntriesPerMail);

		if(batch.Entries.Count == 0)
			return;

		SendResult result = await mail.SendLogNotificationAsync(receiver, batch.Payload).ConfigureAwait(false);

		if(!result.Delivered)
		{
			LogDeliveryFailure(receiver, result);
			return;
		}

		// flag only what was actually delivered, so a failure retries next cycle
		LogNotificationSource.MarkSent(batch);
	}

	private async Task DeliverProgressAsync(NotificationSettings settings)
	{
		if(!settings.ProgressEnabled || settings.Receiver is not { } receiver)
			return;

		if(!progress.IsDue(out DateTime since))
			return;

		TorleLixAccountProgress[] payload = progress.BuildSummary(since);

		// nothing to report: retry soon instead of waiting out the whole period
		if(payload.Length == 0)
		{
			progress.DeferRetry();
			return;
		}

		SendResult result = await mail.SendProgressNotificationAsync(receiver, payload).ConfigureAwait(false);

		// only a successful send closes the window; otherwise the next cycle retries
		if(!result.Delivered)
		{
			LogDeliveryFailure(receiver, result);
			return;
		}

		progress.MarkSent(since);
	}

	private static void LogDeliveryFailure(MailAddress receiver, SendResult result)
	{
		Log.GeneralLog
			.Warn(string.Format(Resources.MailNotificationFailed, receiver.Address), LogSource.Core, result.Error);
	}
}
