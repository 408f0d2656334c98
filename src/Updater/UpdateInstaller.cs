using System.Diagnostics;
using TorleLix.Common;
using Resources = TorleLix.Properties.Resources;

namespace TorleLix.Updater;

/// <summary>Outcome of the startup update check, computed by <see cref="UpdateInstaller.Plan"/>.</summary>
internal sealed record UpdatePlan
{
    /// <summary>
    /// None unless Plan finds a reason to restart, stop or fail.
    /// </summary>
    public UpdateInstallAction Action { get; init; } = UpdateInstallAction.None;

    /// <summary>Full path of the binary to start.</summary>
    public string TargetPath { get; init; } = "";

    /// <summary>Version of the newer binary, when there is one.</summary>
    public int TargetVersion { get; init; } = -1;

    /// <summary>
    /// Version the running code reports. It is set on every plan so a mismatch can be reported with
    /// both numbers.
    /// </summary>
    public int CurrentVersion { get; init; } = -1;

    /// <summary>Version embedded in our own file name, or -1.</summary>
    public int FileVersion { get; init; } = -1;

    /// <summary>
    /// Copies whose version is at or below the newest one seen. Deleting them is best effort and
    /// never stops startup.
    /// </summary>
    public IReadOnlyList<string> ObsoleteFiles { get; init; } = Array.Empty<string>();

    /// <summary>Linux/macOS only: the newer binary is only staged, so the running process has to stop.</summary>
    public bool StopAsLauncher { get; init; }
}

/// <summary>Runs the update flow at startup.</summary>
public sealed class UpdateInstaller
{
    private readonly IUpdateFileSystem _fileSystem;

    public UpdateInstaller(IUpdateFileSystem fileSystem) => _fileSystem = fileSystem;

    public static void RunAtStartup(Action? prepareToExit = null) => new UpdateInstaller(new SystemUpdateFileSystem()).Execute(prepareToExit);

    /// <summary>
    /// Returns without action when the process path or its folder is unknown, so nothing is copied,
    /// started or deleted.
    /// </summary>
    public void Execute(Action? prepareToExit = null)
    {
        var processPath = _fileSystem.ProcessPath;
        var baseFolder = string.IsNullOrEmpty(processPath) ? null : Path.GetDirectoryName(processPath);

        if (string.IsNullOrEmpty(processPath) || string.IsNullOrEmpty(baseFolder))
        {
            return;
        }

        var plan = Plan(processPath, BaseProgram.PatchVersion, _fileSystem.ListFiles(baseFolder), OperatingSystem.IsWindows());

        switch (plan.Action)
        {
            case UpdateInstallAction.VersionMismatch:
                // Started as update#X.dll but we are Y: the update is broken. Do not continue updating, don't create loops.
                throw new Exception(string.Format(Resources.UpdateFileNameVersionMismatch, plan.FileVersion, plan.CurrentVersion));

            // The copy must finish before the start, or the restarted process would run the old
            // base binary. The copy overwrites it.
            case UpdateInstallAction.RestartAsOriginalBinary:
                // We could die in a DLL lock, so copy over and restart from fresh process.
                _fileSystem.Copy(processPath, plan.TargetPath);
                prepareToExit?.Invoke();
                _fileSystem.Start(plan.TargetPath);
                _fileSystem.Exit(0);
                break;

            case UpdateInstallAction.LaunchUpdateBinary:
                DeleteObsoleteFiles(plan);
                prepareToExit?.Invoke();
                _fileSystem.Start(plan.TargetPath);
                // On Linux and macOS the new binary is launched detached, so the user is told to
                // restart by hand.
                if (!OperatingSystem.IsWindows())
                {
                    Console.WriteLine(string.Format(Resources.InstallingUpdateManualRestart, plan.TargetVersion));
                }

                _fileSystem.Exit(0);
                break;

            default:
                DeleteObsoleteFiles(plan);
                // A staged copy with the running version exists, so this process only cleans up
                // and exits.
                if (plan.StopAsLauncher)
                {
                    _fileSystem.Exit(0);
                }

                break;
        }
    }

    /// <summary>
    /// Each file is tried on its own. A failed delete is logged and the loop moves on.
    /// </summary>
    private void DeleteObsoleteFiles(UpdatePlan plan)
    {
        foreach (var file in plan.ObsoleteFiles)
        {
            try
            {
                _fileSystem.Delete(file);
            }
            catch (Exception e)
            {
                LogDeleteFailure(file, e);
            }
        }
    }

    private static void LogDeleteFailure(string file, Exception e)
    {
        try
        {
            Log.GeneralLog.Warn(string.Format(Resources.UpdateObsoleteFileNotDeleted, file), LogSource.Core, e);
        }
        catch (Exception)
        {
            // Nothing works at this point. Keep going, the leftover file does no harm.
        }
    }

    /// <summary>
    /// A pure decision with no filesystem access. Example: running version 5 with matching copies
    /// of versions 3, 5 and 7 gives LaunchUpdateBinary to the 7 copy, with 3 and 5 obsolete.
    /// </summary>
    internal static UpdatePlan Plan(string processPath, int currentVersion, IReadOnlyList<string> files, bool isWindows)
    {
        var baseFileName = string.IsNullOrEmpty(processPath) ? null : Path.GetFileName(processPath);

        if (string.IsNullOrEmpty(baseFileName))
        {
            return new UpdatePlan { Action = UpdateInstallAction.None, CurrentVersion = currentVersion };
        }

        // A name starting with "update" means this process is the staged copy. Its file version
        // must equal the running version, or the update is treated as broken.
        if (baseFileName.StartsWith("update"))
        {
            // We were started as "update#X.dll"
            var fileVersion = UpdateFileNames.VersionFromFileName(baseFileName);
            if (fileVersion != currentVersion)
            {
                return new UpdatePlan { Action = UpdateInstallAction.VersionMismatch, CurrentVersion = currentVersion, FileVersion = fileVersion };
            }

            return new UpdatePlan { Action = UpdateInstallAction.RestartAsOriginalBinary, CurrentVersion = currentVersion, TargetPath = Path.Combine(Path.GetDirectoryName(processPath) ?? "", UpdateFileNames.BaseBinaryName(processPath!)) };
        }

        // Starting at the current version means only strictly newer copies can become the target.
        var maxVersion = currentVersion;
        string? updateFile = null;
        var obsolete = new List<string>();
        var stopAsLauncher = false;

        foreach (var file in files)
        {
            var fileName = Path.GetFileName(file);
            // Only files that map back to our own binary name count. Other files in the folder are
            // ignored.
            if (UpdateFileNames.BaseBinaryName(file) != baseFileName)
            {
                continue;
            }

            var version = UpdateFileNames.VersionFromFileName(fileName);
            // A name that yields -1 is never marked obsolete.
            if (version > maxVersion)
            {
                if (updateFile != null)
                    obsolete.Add(updateFile);
                maxVersion = version;
                updateFile = file;
            }
            else if (version != -1)
            {
                // The running process holds a lock on it, so this can not be deleted until we are gone.
                obsolete.Add(file);

                // The replacement is staged next to the running binary, the user still expects a restart.
                if (version == maxVersion && isWindows == false)
                {
                    stopAsLauncher = true;
                }
            }
        }

        // updateFile is always set here, because maxVersion only rises together with it.
        if (maxVersion > currentVersion)
        {
            return new UpdatePlan { Action = UpdateInstallAction.LaunchUpdateBinary, CurrentVersion = currentVersion, TargetPath = updateFile!, TargetVersion = maxVersion, ObsoleteFiles = obsolete };
        }

        return new UpdatePlan { Action = UpdateInstallAction.None, CurrentVersion = currentVersion, ObsoleteFiles = obsolete, StopAsLauncher = stopAsLauncher };
    }
}

/// <summary>The real filesystem and process creation, so the decisions in <see cref="UpdateInstaller.Plan"/> can be tested.</summary>
internal sealed class SystemUpdateFileSystem : IUpdateFileSystem
{
    public string? ProcessPath => Environment.ProcessPath;

    public IReadOnlyList<string> ListFiles(string directory) => Directory.GetFiles(directory);

    /// <summary>
    /// Overwrites an existing file at the destination.
    /// </summary>
    public void Copy(string source, string destination) => File.Copy(source, destination, true);

    public void Delete(string file) => File.Delete(file);

    /// <summary>
    /// The path is passed to sh as $1 rather than spliced into the command, so spaces or quotes in
    /// it need no escaping. nohup and &amp; let the child outlive this process.
    /// </summary>
    public void Start(string path)
    {
        ProcessStartInfo startInfo;
        if (!OperatingSystem.IsWindows())
        {
            startInfo = new ProcessStartInfo
            {
                FileName = "/bin/sh",
                ArgumentList = { "-c", "nohup \"$1\" >/dev/null 2>&1 &", "sh", path },
                UseShellExecute = false,
                CreateNoWindow = true,
            };
        }
        else
        {
            startInfo = new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };
        }

        // Disposing only releases the handle. The started program keeps running.
        using var process = new Process();
        process.StartInfo = startInfo;
        process.Start();
    }

    public void Exit(int code) => Environment.Exit(code);
}
