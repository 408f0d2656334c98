namespace TorleLix.Updater;

/// <summary>What <see cref="UpdateInstaller"/> does at startup.</summary>
public enum UpdateInstallAction
{
    None,
    VersionMismatch,
    RestartAsOriginalBinary,
    LaunchUpdateBinary
}
