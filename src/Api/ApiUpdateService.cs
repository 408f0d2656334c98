using TorleLix.Common;
using TorleLix.Updater;

namespace TorleLix.Api;

/// <summary>
/// Asks the API for the newest build of this binary on the chosen channel and stores a newer one as
/// update{N}.{running file name} beside the program, where <see cref="UpdateInstaller"/> installs it at the next start.
/// </summary>
public sealed class ApiUpdateService
{
    public async Task CheckAsync(bool isGui)
    {
        try
        {
            GlobalSettings settings = GlobalSettings.Settings;
            if (!isGui && !settings.AutomaticConsoleUpdate)
                return;

            string binary = UpdateFileNames.OriginalBinaryName(isGui);
            string raw = await TorleLixApiClient.Http
                .GetStringAsync($"updates/latest?channel={settings.UpdateChannel}&binary={binary}").ConfigureAwait(false);
            if (TorleLixApiClient.TryParse(raw, SFSerializerContext.Default.DictionaryStringString) is not { } data)
                return;

            ChangelogInfo info = new(data);
            int version = Version.Parse(info.Version).Minor;
            string target = Path.Combine(AppContext.BaseDirectory, UpdateFileNames.UpdateFileName(version, Path.GetFileName(Environment.ProcessPath) ?? binary));
            if (version <= BaseProgram.PatchVersion || File.Exists(target))
                return;

            byte[] build = await TorleLixApiClient.Http
                .GetByteArrayAsync($"updates/download?version={version}&binary={binary}").ConfigureAwait(false);
            // Written under another name first, so a broken download is never installed.
            await File.WriteAllBytesAsync(target + ".part", build).ConfigureAwait(false);
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(target + ".part", File.GetUnixFileMode(target + ".part") | UnixFileMode.UserExecute);
            File.Move(target + ".part", target, true);
            Log.GeneralLog.Info($"Update {info.Version} downloaded, installed at the next start.\n{info.NewFeatures}\n{info.Changes}\n{info.Bugfixes}\n{info.RemovedFeatures}", LogSource.Core);
        }
        catch (Exception e)
        {
            Log.GeneralLog.Warn(Properties.Resources.UpdateCouldNotBeDownloaded, LogSource.Core, e);
        }
    }
}
