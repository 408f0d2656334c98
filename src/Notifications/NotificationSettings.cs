using System.Net.Mail;
using TorleLix.Common;

namespace TorleLix.Notifications;

/// One snapshot of the global notification settings, so a check never sees the
/// recipient and the toggle from two different reads of the settings.
internal readonly record struct NotificationSettings
{
	public bool LogEnabled { get; private init; }

	public bool ProgressEnabled { get; private init; }

	public MailAddress? Receiver { get; private init; }

	public LogWeight Level { get; private init; }

	public static NotificationSettings Capture()
	{
		GlobalSettings settings = GlobalSettings.Settings;

		// An empty or unparsable address yields a null receiver, which turns off both kinds of
		// mail.
		MailAddress? receiver = MailAddress.TryCreate(settings.NotifyEmail, out MailAddress? parsed)
			? parsed
			: null;

		// Log mail also needs the Email notify type. Progress mail depends only on SendProgress.
		return new()
		{
			Receiver = receiver,
			Level = settings.NotifyLevel,
			LogEnabled = receiver is not null && settings.NotifyType is NotifyType.Email,
			ProgressEnabled = receiver is not null && settings.SendProgress
		};
	}
}
