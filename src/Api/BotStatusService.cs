using TorleLix.Common;
using TorleLix.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TorleLix.Api;

public sealed class BotStatusService
{
    private readonly RemoteResourceCache _cache;
    private readonly Dictionary<string, string> _news = [];
    private readonly Action<string> _showNotice;

    public BotStatusService(
        RemoteResourceCache cache,
        Action<string>? showNotice = null)
    {
        _cache = cache;
        _showNotice = showNotice ?? ShowNoticeViaProgram;
    }

    public ReadOnlyCollection<KeyValuePair<string, string>> News
    {
        get
        {
            // Returns a snapshot copy, so later additions never show up in a collection already
            // handed out.
            return _news.ToList().AsReadOnly();
        }
    }
    public event EventHandler<GenericEventArgs<KeyValuePair<string, string>>>? NewsAdded;
    /// <summary>
    /// Refreshes the bot status from <see cref="RemoteResourceCache"/>,
    /// surfaces any new server notice via the registered notice callback, persists
    /// the announced app-version into <see cref="GlobalSettings"/>, merges new news
    /// entries (deduped), and refreshes the server-supplied user agent (when present).
    /// </summary>
    public async Task<StatusResponse?> RefreshAsync(CancellationToken ct = default)
    {
        var status = await _cache.UpdateResourceAsync(RemoteResource.BotStatus, Parse, ct)
            .ConfigureAwait(false);
        if (status is null)
            return null;

        // Compares against the stored version before the assignment below overwrites it. Swapping the two
        // steps would hide every notice.
        if (ShouldShowNotice(status.Notice, GlobalSettings.Settings.AppVersion, status.AppVersion))
            _showNotice(status.Notice);

        // The stored version never drops below this floor.
        GlobalSettings.Settings.AppVersion = Math.Max(status.AppVersion, 2_700_000_000_000L);

        foreach (var (key, value) in status.News)
        {
            // Deduplicated by key, so the first value seen for a key is kept.
            if (!_news.ContainsKey(key))
            {
                _news.Add(key, value);
                InvokeNewsAdded(new KeyValuePair<string, string>(key, value));
            }
        }

        if (status.UserAgent is not null)
            Properties.Settings.Default.LastUserAgent = status.UserAgent;
        // Settings are saved on every successful refresh, even without a new user agent.
        Properties.Settings.Default.Save();
        return status;
    }
    /// <summary>
    /// Decides whether a server notice should be surfaced to the user, given the
    /// notices we already know and the version that was last announced.
    /// </summary>
    internal static bool ShouldShowNotice(string? notice, long appVersion, long statusAppVersion)
    {
        if (string.IsNullOrEmpty(notice))
            return false;
        // This StartsWith overload compares culture-sensitively.
        if (KnownNotices.Any(known => notice.StartsWith(known)))
            return false;
        // A notice is shown only when the announced version differs from the stored one.
        if (appVersion == statusAppVersion)
            return false;
        return true;
    }
    private static StatusResponse? Parse(string raw)
        => TorleLixApiClient.TryParse(raw, SFSerializerContext.Default.StatusResponse);
    private static readonly string[] KnownNotices = ["The S&F servers received"];

    private static void ShowNoticeViaProgram(string notice)
    {
        try
        {
            BaseProgram.Instance.ShowMessage(notice, Resources.MessageOfAdministrator, false);
        }
        catch
        {
            // Failing to show the notice must not break the refresh.
        }
    }
    private void InvokeNewsAdded(KeyValuePair<string, string> news)
    {
        BaseProgram.InvokeEvent(NewsAdded, this, new GenericEventArgs<KeyValuePair<string, string>>
        {
            Value = news
        });
    }
}
