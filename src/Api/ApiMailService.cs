/*
 * Builds a log or progress notification from the receiver address and the global settings, then
 * posts it to the matching API path through one shared helper. That helper turns any failure into
 * a SendResult instead of throwing.
 */
using System.Net.Mail;
using System.Text.Json.Serialization.Metadata;
using TorleLix.Common;

namespace TorleLix.Api;

/// <summary>Mails through the API (POST mail/log, mail/progress); no SMTP of its own.</summary>
public sealed class ApiMailService
{
    public Task<SendResult> SendLogNotificationAsync(MailAddress receiver, IReadOnlyList<TorleLixLogEntry> entries)
    {
        GlobalSettings settings = GlobalSettings.Settings;
        // The spread copies the entries into a new array, so later changes to the caller's list do
        // not reach the posted body.
        return SendAsync("mail/log", new TorleLixLogNotification
        {
            Receiver = receiver.Address,
            HWID = settings.HWID,
            Version = BaseProgram.FullVersion,
            Language = settings.Language,
            Entries = [.. entries]
        }, SFSerializerContext.Default.TorleLixLogNotification);
    }

    public Task<SendResult> SendProgressNotificationAsync(MailAddress receiver, TorleLixAccountProgress[] payload)
    {
        GlobalSettings settings = GlobalSettings.Settings;
        return SendAsync("mail/progress", new TorleLixProgressNotification
        {
            Receiver = receiver.Address,
            HWID = settings.HWID,
            Version = BaseProgram.FullVersion,
            Language = settings.Language,
            Accounts = payload
        }, SFSerializerContext.Default.TorleLixProgressNotification);
    }

    private static async Task<SendResult> SendAsync<T>(string path, T notification, JsonTypeInfo<T> info)
    {
        try
        {
            // Any exception here, including a refused status from PostAsync, becomes Delivered
            // false with that exception. Nothing is rethrown, so callers must check the returned
            // result.
            await TorleLixApiClient.PostAsync(path, notification, info).ConfigureAwait(false);
            return new(true, null);
        }
        catch (Exception e)
        {
            return new(false, e);
        }
    }
}
